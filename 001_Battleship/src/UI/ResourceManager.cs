/*
 * Builds asset paths and bundle names for the game's sprites, materials and prefabs, and loads
 * each asset through one generic loader. Each public loader appends a file extension to the name
 * it is given and picks a folder constant, a bundle name (usually a prefix plus a lower-cased id)
 * and a tag. It then calls LoadResource. LoadResource reads from the named asset bundle through
 * AssetBundleManager, or from Resources when the bundle name is empty. It logs a warning and
 * returns null when the bundle or the asset cannot be found.
 */
using UnityEngine;
using FENLEREN.AssetBundles;
using FENLEREN.Debugging;

namespace Battleship.UI
{
    public class ResourceManager
    {
        /// <summary>
        /// Folder constants end in '/' because LoadResource joins them directly to the file name
        /// with no separator.
        /// </summary>
        const string ANIMATION_BASE_PATH = "Animation/";
        const string TEXTURES_BASE_PATH = "Textures/";
        const string MATERIAL_BASE_PATH = "Material/";

        const string ARENA_PATH = "Textures/Arenas/";

        const string COMMANDER_PATH = "Textures/Commanders/";
        const string COMMANDER_REACTION_PATH = "Textures/Commanders/Reactions/";

        const string SHIP_PATH = "Textures/Ships/";
        const string SMALL_SHIP_PATH = "Textures/Ships/Small/";

        const string ABILITY_PATH = "Textures/Abilities/";

        const string BADGE_PATH = "Textures/Badges/";

        const string PROFILE_PATH = "Textures/Profile/";

        const string SHOP_PATH = "Textures/Shop/";

        const string GRID_ATTACHMENT_PATH = "Textures/GridAttachments/";

        const string GRID_ANIM_PREFABS = "Textures/GridAttachments/AnimPrefabs/";

        const string GRID_PREFABS = "Grid/";

        /// <summary>
        /// Bundle constants ending in '_' are prefixes that take a lower-cased id, so one id maps
        /// to one bundle; MATERIAL_BUNDLE is used whole as a single bundle name.
        /// </summary>
        const string ARENA_BUNDLE = "arenas_";
        const string ABILITY_BUNDLE = "abilities_icons_";
        const string COMMANDER_BUNDLE = "commanders_";
        const string COMMANDER_REACTION_BUNDLE = "commanders_reactions_";
        const string SHIP_BUNDLE = "ships_";
        const string SMALL_SHIP_BUNDLE = "ships_small_";
        const string ANIMATION_BUNDLE = "animations_";
        const string MATERIAL_BUNDLE = "materials";

        #region ArenaTextures
        /// <summary>
        /// Example: ("Floor", "Desert", "ingame") gives file "Floor.png" and bundle
        /// "arenas_desert", and the asset path
        /// "Assets/Battleship/Resources/Textures/Arenas/Floor.png". A null arenaId throws at
        /// ToLower.
        /// </summary>
        public static Sprite LoadArenaTexture(string filename, string arenaId, string tag)
        {
            filename += ".png";
            return LoadResource<Sprite>(filename, ARENA_PATH, ARENA_BUNDLE + arenaId.ToLower(), tag);
        }

        /// <summary>
        /// Same folder as LoadArenaTexture, but reads from a separate bundle named with a
        /// "_background" suffix, e.g. "arenas_desert_background".
        /// </summary>
        public static Sprite LoadArenaBackgroundTexture(string filename, string arenaId, string tag)
        {
            filename += ".png";
            return LoadResource<Sprite>(filename, ARENA_PATH, ARENA_BUNDLE + arenaId.ToLower() + "_background", tag);
        }
        #endregion

        #region CommanderTextures
        public static Sprite LoadCommanderTexture(string filename, string commanderId, string tag)
        {
            filename += ".png";
            return LoadResource<Sprite>(filename, COMMANDER_PATH, COMMANDER_BUNDLE + commanderId.ToLower(), tag);
        }

        public static Sprite LoadCommanderBackgroundTexture(string filename, string commanderId, string tag)
        {
            filename += ".png";
            return LoadResource<Sprite>(filename, COMMANDER_PATH, COMMANDER_BUNDLE + commanderId.ToLower() + "_background", tag);
        }

        /// <summary>
        /// Commander textures share one folder and are spread over three bundles per commander: the
        /// plain one, "_background" and "_base".
        /// </summary>
        public static Sprite LoadCommanderBaseTexture(string filename, string commanderId, string tag)
        {
            filename += ".png";
            return LoadResource<Sprite>(filename, COMMANDER_PATH, COMMANDER_BUNDLE + commanderId.ToLower() + "_base", tag);
        }

        /// <summary>
        /// Takes the fixed file IconAvatar.png from the badge folder, but from the "badge_icons"
        /// bundle, which has no numeric suffix, unlike LoadBadgeTexture.
        /// </summary>
        public static Sprite LoadDefaultCommanderAvatarTexture(string tag)
        {
            return LoadResource<Sprite>(string.Concat("IconAvatar", ".png"), BADGE_PATH, "badge_icons", tag);
        }

        /// <summary>
        /// Passes an empty tag, and every material comes from the single "materials" bundle.
        /// </summary>
        public static Material LoadMaterial(string fileName)
        {
            fileName = fileName + ".mat";
            return LoadResource<Material>(fileName, MATERIAL_BASE_PATH, MATERIAL_BUNDLE, "");
        }

        public static Sprite LoadCommanderReactionTexture(string filename, string commanderReactionId)
        {
            filename += ".png";
            return LoadResource<Sprite>(filename, COMMANDER_REACTION_PATH, COMMANDER_REACTION_BUNDLE + commanderReactionId.ToLower(), "ingame");
        }
        #endregion

        #region AbilityTextures
        public static Sprite LoadAbilityTexture(string textureName, string abilityId, string tag = "ingame")
        {
            textureName += ".png";
            return LoadResource<Sprite>(textureName, ABILITY_PATH, ABILITY_BUNDLE + abilityId.ToLower(), tag);
        }
        #endregion

        #region ShipTextures
        /// <summary>
        /// The tag is fixed to "ingame". The fleet name is lower-cased to choose the per-fleet
        /// bundle.
        /// </summary>
        public static Sprite LoadShipTexture(string filename, string fleet)
        {
            filename += ".png";
            return LoadResource<Sprite>(filename, SHIP_PATH, SHIP_BUNDLE + fleet.ToLower(), "ingame");
        }

        public static Sprite LoadShipTextureSmall(string filename, string fleet, string tag)
        {
            filename += ".png";
            return LoadResource<Sprite>(filename, SMALL_SHIP_PATH, SMALL_SHIP_BUNDLE + fleet.ToLower(), tag);
        }
        #endregion
        #region AnimationPrefabs
        /// <summary>
        /// The prefab's own name, lower-cased, picks the bundle, so each animation prefab is
        /// expected to sit in its own bundle.
        /// </summary>
        public static GameObject LoadAnimation(string resourceName, string tag)
        {
            return LoadResource<GameObject>(resourceName + ".prefab", ANIMATION_BASE_PATH, ANIMATION_BUNDLE + resourceName.ToLower(), tag);
        }
        #endregion

        public static GameObject LoadGridAnimPrefab(string filename)
        {
            filename += ".prefab";
            return LoadResource<GameObject>(filename, GRID_ANIM_PREFABS, "grid_anim_prefabs", "ingame");
        }

        public static GameObject LoadGridPrefab(string filename)
        {
            filename += ".prefab";
            return LoadResource<GameObject>(filename, GRID_PREFABS, "grid_prefabs", "ingame");
        }

        #region BadgeTextures
        /// <summary>
        /// Expects names in the form prefix_number. The number divided by 10 (integer division)
        /// picks the bundle: "Badge_12" reads file "Badge_12.png" from "badge_icons_1", and 0 to 9
        /// go to "badge_icons_0". A name without '_' throws IndexOutOfRangeException, and a
        /// non-numeric second part throws FormatException.
        /// </summary>
        public static Sprite LoadBadgeTexture(string resourceName)
        {
            string[] splitName = resourceName.Split('_');
            resourceName += ".png";
            int index = int.Parse(splitName[1]);
            return LoadResource<Sprite>(resourceName, BADGE_PATH, "badge_icons_" + (index / 10), "permanent");
        }
        #endregion

        #region ProfileTextures
        public static Sprite LoadProfileTexture(string resourceName)
        {
            resourceName += ".png";
            return LoadResource<Sprite>(resourceName, PROFILE_PATH, "profile_icons", "frontend");
        }
        #endregion

        #region ShopTextures
        public static Sprite LoadShopTexture(string resourceName)
        {
            resourceName += ".png";
            return LoadResource<Sprite>(resourceName, SHOP_PATH, "shop_textures", "frontend");
        }
        #endregion

        #region Grid Attachment
        public static Sprite LoadGridAttachment(string resourceName, string tag = "ingame")
        {
            resourceName += ".png";
            return LoadResource<Sprite>(resourceName, GRID_ATTACHMENT_PATH, "grid_attachments", tag);
        }
        #endregion

        #region Resource Loading
        /// <summary>
        /// Joins the folder and id into a relative path. For bundle loads it prefixes the
        /// project-relative Resources folder, because assets in a bundle are addressed by their
        /// full asset path.
        /// </summary>
        public static T LoadResource<T>(string id, string specificPath, string assetbundle, string tag)
            where T : UnityEngine.Object
        {
            string resourcePath = string.Format("{0}{1}", specificPath, id);
            T t = default(T);

            // An empty bundle name means a Resources.Load using the unprefixed relative path,
            // extension included.
            if (assetbundle != "")
            {
                resourcePath = string.Format("{0}{1}", "Assets/Battleship/Resources/", resourcePath);
                AssetBundle bundle = AssetBundleManager.Instance.LoadBundle(assetbundle, tag);
                if (bundle == null) M.LogWarningF(typeof(ResourceManager).Name, "Failed to load assetbundle: {0}, tag: {1}, asset requested: {2}", assetbundle, tag, resourcePath);
                else t = bundle.LoadAsset<T>(resourcePath);
            }
            else t = Resources.Load<T>(resourcePath);

            // Unity's overloaded == also treats destroyed objects as null. A missing bundle leaves
            // t at default, so it reaches this warning too and null is returned.
            if (t == null)
            {
                M.LogWarningF(typeof(ResourceManager).Name, "Resource not found: {0}", resourcePath);
                return default(T);
            }

            return t;
        }
        #endregion
    }
}
