/*
 * Static helpers shared across the game, most of them standing alone. Purchase checks form the one
 * linked path. CheckIapOwned sends bundle-like ids to _OwnsBundle and the rest to _OwnsProduct;
 * both ask IAPController for metadata and ownership and read the static bundle table, so owning
 * season_pass or an owned bundle listing an item counts as owning that item. Arena and commander
 * availability sits on top of this by prefixing lowercase names. The curve getters build their
 * curve once and return the cached instance on later calls.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using Battleship;
using Battleship.Data;
using Battleship.Data.Descriptor;
using Facebook.Unity;
using FENLEREN;
using FENLEREN.Debugging;
using FENLEREN.Purchasing;
using UnityEngine.UI;

namespace Battleship
{
    public static class Utils
    {
        /// <summary>
        /// Filled lazily by the getters below; setting one to null forces a rebuild on the next
        /// call.
        /// </summary>
        public static AnimationCurve s_AnimationCurveBounce;
        public static AnimationCurve s_AnimationCurveGlowBounce;

        /// <summary>
        /// Enum.Parse here is case-sensitive and throws on a name T does not define.
        /// </summary>
        public static T ParseEnum<T>(string value)
        {
            return (T)Enum.Parse(typeof(T), value);
        }

        /// <summary>
        /// A value with no named member comes back as its number, so 7 gives "7".
        /// </summary>
        public static string EnumString<T>(int value)
        {
            return Enum.ToObject(typeof(T), value).ToString();
        }

        public static Data.Cell GetCellByScreenPosition(Camera camera, Vector2 position)
        {
            RaycastHit hitInfo;
            // Only colliders on the Grid layer are hit, at any distance; a hit object without a
            // CellView also yields null.
            if(Physics.Raycast(camera.ScreenPointToRay(position), out hitInfo, float.MaxValue, LayerMask.GetMask("Grid")))
            {
                View.CellView view = hitInfo.collider.gameObject.GetComponent<View.CellView>();
                if (view != null)
                {
                    return view.data;
                }
            }
            return null;
        }

        public static View.PlayerShipCompartmentView GetShipCompartmentByScreenPosition(Camera camera, Vector2 position)
        {
            RaycastHit hitInfo;
            if(Physics.Raycast(camera.ScreenPointToRay(position), out hitInfo, float.MaxValue, LayerMask.GetMask("Ship")))
            {
                View.PlayerShipCompartmentView view = hitInfo.collider.gameObject.GetComponent<View.PlayerShipCompartmentView>();
                if (view != null)
                {
                    return view;
                }
            }
            return null;
        }

        /// <summary>
        /// In-place Fisher-Yates. k is drawn from [0, n) before n drops, so an element may stay in
        /// place and every order is reachable. Each call advances the shared
        /// GameController.s_Random.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)  
        {
            var n = list.Count;
            while (n > 1) 
            {
                int k = GameController.s_Random.Next(n);
                n--;
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }

        /// <summary>
        /// Fills row by row from (0,0), so an area of {2,3} gives
        /// (0,0),(0,1),(0,2),(1,0),(1,1),(1,2).
        /// </summary>
        public static Data.Coord[] CreatePatternFromAbility(Data.Ability ability)
        {
            var coords = new Data.Coord[ability.area[0] * ability.area[1]];
            var index = 0;
            for (int i = 0; i < ability.area[0]; i++)
            {
                for (int j = 0; j < ability.area[1]; j++)
                {
                    coords[index] = new Data.Coord(i, j);
                    index++;
                }
            }
            return coords;
        }

        public static string GetDataPath()
        {
            // Ends with a slash so file names can be appended directly.
            return string.Format("{0}/DataCache/", Application.persistentDataPath);
        }

        public static void CreateDirectoryIfNotExists(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// Inserts a space before each uppercase letter except the first, so "ColossusBay" becomes
        /// "Colossus Bay"; consecutive capitals are split one by one.
        /// </summary>
        public static string GetArenaNameFromId(string id)
        {
            var builder = new StringBuilder();
            char[] charArr = id.ToCharArray();
            var len = charArr.Length;
            for(int i = 0; i < len; i++)
            {
                if (char.IsUpper(charArr[i]) && i > 0)
                {
                    builder.Append(" ");
                }
                builder.Append(charArr[i]);
            }
            
            return builder.ToString();
        }

        // Based on arithmetic progression
        public static int GetRankProgressFromMedals(int medals, out int currentRankMedals, out int medalsToRankUp)
        {
            // Rank 2 starts at 2 medals, and the gap to the next rank grows by one on each even
            // rank, giving thresholds 2, 5, 8, 12, 16, 21. With 5 medals the loop reaches rank 2
            // at 2 (gap now 3), reaches rank 3 at 5, and stops at 8, returning rank 3 with
            // currentRankMedals 0 and medalsToRankUp 3.
            int rank = 1;
            int medalsWhenRankUp = 2;
            currentRankMedals = medals % medalsWhenRankUp;
            medalsToRankUp = medalsWhenRankUp;
            
            if(medals < medalsWhenRankUp)
            {
                return rank;
            }

            int prevMedalsWhenRankUpThreshold = medalsWhenRankUp;
            int nextMedalsWhenRankUpThreshold = medalsWhenRankUp;

            while (nextMedalsWhenRankUpThreshold <= medals)
            {
                rank++;
                // The gap grows before it is added, so the gap after reaching an even rank is
                // already the larger one.
                if (rank % 2 == 0)
                {
                    medalsWhenRankUp++;
                }
                prevMedalsWhenRankUpThreshold = nextMedalsWhenRankUpThreshold;
                nextMedalsWhenRankUpThreshold += medalsWhenRankUp;
            }

            // prev is the threshold of the rank just reached, so this is the progress within that
            // rank.
            currentRankMedals = medals - prevMedalsWhenRankUpThreshold;
            medalsToRankUp = medalsWhenRankUp;
            return rank;
        }

        /// <returns>The badge name for rank.</returns>
        /// <param name="rank">Rank.</param>
        public static string GetBadgeNameForRank(int rank)
        {
            return string.Format("IconBadge_{0}", rank.ToString());
        }

        public static int GetBadgeStarsForRank(int rank)
        {
            // Stars cycle 1 to 5: ranks 5 and 10 give 5, and rank 7 gives 2.
            if (rank % 5 == 0)
                return 5;
            else
                return rank % 5;
        }

        /// <summary>
        /// Fisher-Yates shuffle on an int array of size n
        /// </summary>
        /// <returns>The randomised index array.</returns>
        /// <param name="size">Size.</param>
        public static int[] RandomisedIndexArray(int size)
        {
            // A negative size gives null, and zero gives an empty array.
            if (size < 0)
            {
                return null;
            }

            var arr = new int[size];
            for (int i = 0; i < arr.Length; i++)
            {
                arr[i] = i;
            }

            int n = arr.Length;

            while (n > 1)
            {
                int k = GameController.s_Random.Next(n);
                n--;
                // Same shuffle as Shuffle, but it skips the swap when k equals n because that swap
                // would change nothing.
                if (k != n)
                {
                    int value = arr[k];
                    arr[k] = arr[n];
                    arr[n] = value;
                }
            }

            return arr;
        }

        public static string GetTranslation(string term, bool applyParameters = false)
        {
            var translation = "";
            // On a miss, a warning naming the term is logged and translation is returned as the
            // lookup left it, so callers should not count on text.
            if(!I2.Loc.LocalizationManager.TryGetTranslation(term, out translation,
                true, 0, true, applyParameters)){
                M.LogWarningF("Localization", "Missing localization key: '{0}'", term);
            }
            return translation;
        }

        public static bool IsAvailable(string productId)
        {
            // An id with no IAPController metadata is treated as free. Otherwise availability
            // means ownership, either direct or through a bundle or season_pass.
            var product = IAPController.Instance.GetProductMetadata(productId);
            return product == null || CheckIapOwned(productId);
		}

        public static string[] GetAvailableArenas()
        {
            string[] allArenas = DataStore.ListPossibleArenas();
            List<string> available = new List<string>();

            for (int i = 0; i < allArenas.Length; i++)
            {
                // Product ids are the lowercase arena name after arena_, so BalticSea is checked
                // as arena_balticsea.
                if (Utils.IsAvailable("arena_" + allArenas[i].ToLower()))
                {
                    available.Add(allArenas[i]);
                }
            }
            return available.ToArray();
        }

        public static string[] GetAvailableCommanders()
        {
            string[] allCommanders = DataStore.ListPossibleCommanders();
            List<string> available = new List<string>();

			foreach (string commander in allCommanders)
			{
                // The same lowercase scheme applies, with a commander_ prefix.
                if (Utils.IsAvailable("commander_" + commander.ToLower()))
                {
                    available.Add(commander);
                }
            }
            return available.ToArray();
        }

        public static AnimationCurve GetAnimationCurveBounce()
        {
            if(s_AnimationCurveBounce != null)
            {
                return s_AnimationCurveBounce;
            }

            // Keys at (0,0), (0.75,1.15) and (1,1) overshoot to 1.15 before settling at 1.
            var curve = new AnimationCurve();
            curve.AddKey(new Keyframe(0, 0));
            curve.keys[0].inTangent = 1;
            curve.AddKey(new Keyframe(0.75f, 1.15f));
            curve.keys[1].inTangent = 0;
            curve.AddKey(new Keyframe(1, 1));
            curve.keys[2].inTangent = -1;
            s_AnimationCurveBounce = curve;
            return curve;
        }

        public static AnimationCurve GetAnimationCurveBounceHPGlow()
        {
            if(s_AnimationCurveGlowBounce != null)
            {
                return s_AnimationCurveGlowBounce;
            }

            var keyValuePairs = new List<float[]>();

            // Rises to 1.1 at time 0.75, then falls back to 0.5 at the end.
            keyValuePairs.Add(new float[]{ 0, 0 });
            keyValuePairs.Add(new float[] { 0.75f, 1.1f });
            keyValuePairs.Add(new float[]{ 1, 0.5f });
            s_AnimationCurveGlowBounce = GetAnimationCurve(keyValuePairs);

            return s_AnimationCurveGlowBounce;
        }

        /// <summary>
        /// Each entry is {time, value}, with an optional third in-tangent. For the first and last
        /// entries the tangent is instead 1 or -1, following the direction toward their neighbour;
        /// for the glow pairs that is 1 (since 1.1 &gt; 0) and -1 (since 1.1 &gt; 0.5). This needs
        /// at least two entries, and times in ascending order so that keys[i] matches entry i after
        /// AddKey sorts the keys.
        /// </summary>
        public static AnimationCurve GetAnimationCurve(List<float[]> keyValuePairs)
        {
            var curve = new AnimationCurve();

            for (int i = 0; i < keyValuePairs.Count; ++i)
            {
                var pair = keyValuePairs[i];
                curve.AddKey(new Keyframe(pair[0], pair[1]));

                var inTangent = pair.Length == 3 ? pair[2] : 0;

                if (i == 0)
                {
                    inTangent = keyValuePairs[i + 1][1] > pair[1] ? 1 : -1;
                }
                else if (i == (keyValuePairs.Count - 1))
                {
                    inTangent = keyValuePairs[i - 1][1] > pair[1] ? -1 : 1;
                }

                curve.keys[i].inTangent = inTangent;
            }

            return curve;
        }

      
        public static void AnimatePopup(GameObject popupRoot, float duration = 0.5f)
        {
            // The root must contain a Content/Popup child. It is scaled to zero before the root is
            // shown, so it never flashes at full size.
            var popup = popupRoot.transform.Find("Content/Popup");
            var curve = GetAnimationCurveBounce();

            popup.localScale = Vector3.zero;
            popupRoot.gameObject.SetActive(true);

            // The tween belongs to the popup object and maps 0..1 through the bounce curve, so
            // scale peaks at 1.15 three quarters of the way through duration.
            LeanTween.value(popup.gameObject, 0, 1, duration).setOnUpdate((val) =>
            {
                popup.localScale = Vector3.one * curve.Evaluate(val);
            });
        }

        /// <summary>
        /// The instance is created active and deactivated afterwards, so Awake and OnEnable of an
        /// active prefab have already run when it is returned.
        /// </summary>
        public static GameObject InstantiateDisabled(this GameObject prefab, Transform parent = null)
        {
            var instance = GameObject.Instantiate(prefab, parent);
            instance.SetActive(false);
            return instance;
        }

        /// <summary>
        /// T is added when the prefab lacks it, before deactivation.
        /// </summary>
        public static T InstantiateDisabled<T>(this GameObject prefab, Transform parent = null) where T : Component
        {
            var instance = GameObject.Instantiate(prefab, parent);
            var component = instance.GetComponent<T>();
            if(component == null)
            {
                component = instance.AddComponent<T>();
            }
            instance.SetActive(false);
            return component;
        }
        
        /// <summary>
        /// Keeps the text before the first space, so "A B" gives "A" and a leading space gives an
        /// empty string. Null or empty input logs an error and returns an empty string.
        /// </summary>
        public static string StandardizeFBDisplayName(string n, int maxChars = -1)
        {
            if (string.IsNullOrEmpty(n))
            {
                M.LogError("Utils", "Got null or empty string when trying to handle player name");
                return "";
            }

            return n.Split(' ')[0];
        }

        public static AbilityDesc GetSpecialAbilityFromFleetDescriptor(FleetDesc fd)
        {
            // Fleet ids containing _CLA have no special ability. Otherwise the result is the first
            // ability of the ship at index 4, or null when that ship has no ability array, so the
            // fleet needs at least five ships.
            if(fd.id.Contains("_CLA"))
            {
              return null;
            }
            return fd.ships[4].abilities?[0];
        }

        /// <summary>
        /// Maps each bundle product id to the product ids it unlocks; items are mixed case and are
        /// lowered before comparison with metadata ids.
        /// </summary>
        private readonly static Dictionary<string, string[]> m_ShopBundleItems = new Dictionary<string, string[]>
        {
            { "deal_gamepass", new string[]{
                        "commander_VIK",
                        "arena_BalticSea",
                        "commander_AAF",
                        "arena_ColossusBay",
                        "commander_NPL",
                        "arena_StraitofGibraltar",
                        "commander_RYN",
                        "arena_DoverCliffs"
                } },
            { "pack_queens", new string[]{
                        "commander_VIK",
                        "arena_BalticSea",
                        "commander_AAF",
                        "arena_ColossusBay"
                } },
            { "pack_sails", new string[]{
                        "commander_NPL",
                        "arena_StraitofGibraltar",
                        "commander_RYN",
                        "arena_DoverCliffs"
                } },
            { "bundle_vik", new string[]{
                    "commander_VIK",
                    "arena_BalticSea"
                } },
            { "bundle_npl", new string[]{
                        "commander_NPL",
                        "arena_StraitofGibraltar"
                } },
            { "bundle_ryn", new string[]{
                        "commander_RYN",
                        "arena_DoverCliffs"
                } },
            { "bundle_aaf", new string[]{
                        "commander_AAF",
                        "arena_ColossusBay"
                }},
        };

        public static string[] ListAvailableBundles()
		{
            return new List<string>(m_ShopBundleItems.Keys).ToArray();
        }

        public static bool CheckIapOwned(string id)
        {
            bool owned = false;
            // Routing is by substring, so any id containing gamepass, pack or bundle is treated as
            // a bundle.
            if (id.Contains("gamepass") || id.Contains("pack") || id.Contains("bundle"))
            {
                owned = _OwnsBundle(id);
            }
            else
            {
                owned = _OwnsProduct(id);
            }
            return owned;
        }
		
        /// <summary>
        /// Unknown products are not owned. Otherwise a product is owned when bought directly, when
        /// season_pass is owned, or when an owned bundle lists it, and the loop stops at the first
        /// match.
        /// </summary>
        private static bool _OwnsProduct(string productId)
        {
            var owned = false;

            var product = IAPController.Instance.GetProductMetadata(productId);
            if (product == null)
            {
                return false;
            }

            owned = IAPController.Instance.IsOwned(product, false);
            if (!owned)
            {
                // season_pass is appended to the bundle keys so that it is checked in the same
                // pass.
                var enumerator = new List<string>(m_ShopBundleItems.Keys) { "season_pass" }.GetEnumerator();
                while (!owned && enumerator.MoveNext())
                {
                    var bundle = IAPController.Instance.GetProductMetadata(enumerator.Current);
                    if (bundle.product_id == "season_pass")
                    {
                        if (IAPController.Instance.IsOwned(bundle, false))
                            owned = true;
                    }
                    else
                    {
                        var items = GetBundleItems(enumerator.Current);

                        if (items != null)
                        {
                            for (int i = 0, l = items.Length; i < l; ++i)
                            {
                                if (items[i].ToLower() == product.product_id && IAPController.Instance.IsOwned(bundle, false))
                                {
                                    owned = true;
                                    break;
                                }
                            }
                        }
                    }

                }
            }
            return owned;
        }

        /// <summary>
        /// A bundle counts as owned when it was bought, when season_pass is owned, or when
        /// _OwnsProduct finds every listed item owned. Suppose pack_queens was not bought but
        /// bundle_vik and bundle_aaf were, and item metadata exists: each of its four items is
        /// covered by one of those bundles, so it returns true. Unknown bundles or item lists give
        /// false.
        /// </summary>
        private static bool _OwnsBundle(string bundleId)
        {
            var bundle = IAPController.Instance.GetProductMetadata(bundleId);
            if (bundle != null)
            {
                var bundleOwned = IAPController.Instance.IsOwned(bundle, false);

                var seasonPass = IAPController.Instance.GetProductMetadata("season_pass");
                bool seasonPassOwns = seasonPass != null && IAPController.Instance.IsOwned(seasonPass, false);
                if (seasonPassOwns || bundleOwned)
                {
                    return true;
                }

                var items = GetBundleItems(bundleId);

                if (items != null)
                {
                    for (int i = 0, l = items.Length; i < l; ++i)
                    {
                        if(!_OwnsProduct(items[i].ToLower()))
                        {
                            return false;
                        }
                    }
                    return true;
                }
                return false;
            }
            return false;
        }

        public static string[] GetBundleItems(string bundleId)
        {
            string[] result;
            m_ShopBundleItems.TryGetValue(bundleId, out result);
            // Unknown bundle ids log a warning and return null.
            if(result == null)
            {
                M.LogWarningF("Utils", "Failed to get bundle [{0}] items", bundleId);
            }
            return result;
        }

        /// <summary>
        /// The joiner goes between elements only, and an empty array gives an empty string.
        /// </summary>
        public static string Join(this string[] array, string joiner){
            var builder = new StringBuilder();
            for(int i = 0, l = array.Length; i < l; ++i)
            {
                builder.Append(array[i]);
                if(i < l - 1){
                    builder.Append(joiner);
                }
            }
            return builder.ToString();
        }

        public static string GetSpecialAbilityDescription(AbilityDesc abilityDesc, string localizationTab)
        {
            var desc = "";
            // A missing area reads as 1; otherwise it reads as width x height, so {3,2} gives 3x2.
            var rangeStr = (abilityDesc.area == null) ? "1" : string.Format("{0}x{1}", abilityDesc.area[0], abilityDesc.area[1]);
            var localizedDescription = Utils.GetTranslation(localizationTab + "/Ability/" + abilityDesc.name + "/DescriptionMenu");
        
            // Each id feeds the translated text different format arguments. A translation with
            // more placeholders than supplied makes string.Format throw. AC passes "1" and
            // accuracy minus one, so accuracy 4 yields 1 and 3.
            if (abilityDesc.id == "BM")
            {
                desc = string.Format(localizedDescription, rangeStr);
            }
            else if (abilityDesc.id == "PS")
            {
                desc = string.Format(localizedDescription, abilityDesc.accuracy);
            }
            else if (abilityDesc.id == "SV")
            {
                desc = string.Format(localizedDescription, abilityDesc.accuracy, abilityDesc.accuracy);
            }
            else if (abilityDesc.id == "AC")
            {
                desc = string.Format(localizedDescription, "1", abilityDesc.accuracy - 1);
            }
            else
            {
                desc = localizedDescription;
            }
            return desc;
        }

        public static UnityEngine.UI.Image CreateGridPreviewImage(Transform parent, float margin)
        {
            var previewArea = new GameObject();
            previewArea.transform.SetParent(parent);
            previewArea.transform.localScale = Vector3.one;
            var areaMask = previewArea.AddComponent<Image>();
            areaMask.name = "image";

            // It is not a raycast target, so it does not block clicks. It stretches over the
            // parent, inset by margin on every side.
            areaMask.raycastTarget = false;
            areaMask.rectTransform.anchorMin = Vector2.zero;
            areaMask.rectTransform.anchorMax = Vector2.one;
            areaMask.rectTransform.offsetMin = Vector2.one * margin;
            areaMask.rectTransform.offsetMax = Vector2.one * -margin;

            return areaMask;
        }
    }
}
