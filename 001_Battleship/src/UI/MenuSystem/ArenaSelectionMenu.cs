/*
 * Drives the arena-picking screen. Setup loads the arena list once and fills the arena scroll
 * view. It also picks the grid type from the game mode passed in the menu arguments. Clicking an
 * arena goes through _UpdateArenaDetails, which refreshes the name, background, price and the two
 * grid-type items; the grid items report back through _OnGridTypeSelected. Confirming writes the
 * chosen arena id, with a "Classic" suffix for the classic grid, into the shared MenuArgs and
 * passes them on to HeadToHeadMenu. In local multiplayer, Setup also reports the Arena phase to
 * the current lobby and records it locally once the call succeeds.
 */
using System.Collections.Generic;
using System.Linq;
using Battleship.Data;
using FENLEREN.Analytics;
using FENLEREN.Debugging;
using FENLEREN.Purchasing;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using TMPro;
using FENLEREN;
using Battleship.GameSparks;

using M = FENLEREN.Debugging.M;
using GameSparks.Core;

namespace Battleship.UI.MenuSystem
{
    /// <summary>
    /// This menu allows the player to select arena with their associated gamemode type (Commander or Classic)
    /// </summary>
    public class ArenaSelectionMenu : Menu<ArenaSelectionMenu>
    {
        #region FIELDS
        /// <summary>
        /// Shared arguments carried from menu to menu; read for game mode and variation, and
        /// written with the selected arena id before moving on.
        /// </summary>
        private MenuArgs m_MenuArgs;

        //*** Arena Selection Specific ***/
        [Header("Arena Selection Specific")]
        [SerializeField]
        private TextMeshProUGUI m_ArenaNameLabel;
        [SerializeField]
        private TextMeshProUGUI m_ArenaDescriptionLabel;
        [SerializeField]
        private ArenaScrollItem m_ArenaScrollItemPrefab;
        [SerializeField]
        private ArenaScrollView m_ArenaScrollView;
        [SerializeField]
        private Button m_PurchaseButton;
        [SerializeField]
        private Button m_SelectArenaButton;
        [SerializeField]
        private GameObject[] m_MobileElements;
        [SerializeField]
        private GameObject[] m_SteamElements;
        [SerializeField]
        private GridSelectionItem m_ClassicGridType;
        [SerializeField]
        private GridSelectionItem m_CommandersGridType;
        [SerializeField]
        private GameObject m_ProgressLockedWarning;

        /// <summary>
        /// Sprite cache keyed by arena name, used by _LoadArenaBackground and emptied whenever the
        /// menu is disabled.
        /// </summary>
        Dictionary<string, Sprite> m_CachedArenas = new Dictionary<string, Sprite>();

        [Header("Local Multiplayer")]
        [SerializeField]
        private GameObject[] m_DefaultNavbarElements;
        [SerializeField]
        private GameObject[] m_LMElements;

        /// <summary>
        /// Holds "classic" or "enhanced", whichever grid item was last selected;
        /// OnArenaSelectedClicked reads it to decide the arena id suffix.
        /// </summary>
        private string m_SelectedGridType;

        /// <summary>
        /// Loaded on the first Setup only and reused on later opens.
        /// </summary>
        private string[] m_Arenas;

        #endregion FIELDS

        #region PUBLIC METHODS
        public static void Show(MenuArgs args = null)
        {
            Open(args);
        }

        public static void Hide()
        {
            Close();
        }
        #endregion PUBLIC METHODS

        #region HELPER METHODS
        private void OnSteamResizeDone()
        {
            GetComponent<Animator>().enabled = false;
        }

        protected override void Setup()
        {
            // A cast that fails yields null, and the game-mode reads below would then throw, so
            // callers must open this menu with MenuArgs.
            m_MenuArgs = m_BaseArgs as MenuArgs;

            int defaultIndex = 0;
            
            if (m_Arenas == null)
            {
                m_Arenas = DataStore.ListPossibleArenas();
            }

            m_ClassicGridType.Init("classic", _OnGridTypeSelected);
            m_CommandersGridType.Init("enhanced", _OnGridTypeSelected);

            // Add arenas
            if (!m_ArenaScrollView.IsLoaded())
            {
                // Subscribing only when the view is not yet loaded keeps a reopen from adding the
                // same handler twice.
                m_ArenaScrollView.OnItemClicked += _UpdateArenaDetails;
                m_ArenaScrollView.Init(m_ArenaScrollItemPrefab, m_Arenas, defaultIndex, false);
            }
            else
            {
                // On a reopen the view keeps its items, so only the selection is moved back to the
                // first arena.
                m_ArenaScrollView.SetSelectedIndex(defaultIndex, true);
            }

            m_ArenaScrollView.Sort();
            
            // Any mode other than Classic, Commanders included, starts on the "enhanced" grid.
            _OnGridTypeSelected(m_MenuArgs.SelectedGameMode == EGameMode.Classic ? "classic" : "enhanced");

            // This setup always shows the mobile layout and hides the Steam-only elements.
            foreach (var obj in m_SteamElements)
            {
                obj.gameObject.SetActive(false);
            }
            foreach (var obj in m_MobileElements)
            {
                obj.gameObject.SetActive(true);
            }

            // broadcast lm sync state
            if (m_MenuArgs.SelectedVariation == EVariation.LocalMultiplayer)
            {
                // Tells the lobby that the local multiplayer flow has reached arena selection; the
                // result arrives in _OnUpdateLMLobbyPhaseCallback.
                GameSparksService.Instance.gsChallengesHandler.UpdateLMLobbyPhase(GameSparksService.Instance.gsChallengesHandler.GetCurrentLobby().Id,
                    GSMatchmaking.EMatchmakingSyncLM.Arena, false, _OnUpdateLMLobbyPhaseCallback);
            }
        }

        private void _OnUpdateLMLobbyPhaseCallback(int retCode, GSData data)
        {
            M.Log("ArenaSelectionMenu", "LM host lobby sync callback");
            // A non-negative return code counts as success; only then is the local lobby copy
            // marked as being in the Arena phase, so on failure it keeps its previous state.
            if (retCode >= 0)
            {
                GameSparksService.Instance.gsChallengesHandler.GetCurrentLobby().LMSyncState = GSMatchmaking.EMatchmakingSyncLM.Arena;
            }
        }
        
        public override void Reopen()
        {
            base.Reopen();
            // Setup runs again on each reopen so the selection, grid type and lobby phase reflect
            // the new MenuArgs.
            Setup();
        }
        
        public override void Unload()
        {
            base.Unload();
            m_ArenaScrollView.Unload();
        }

        private void _OnGridTypeSelected(string type)
        {
            m_SelectedGridType = type;
            // A type other than the two known strings leaves both items deselected.
            m_ClassicGridType.SetSelected(type.Equals("classic") ? true : false);
            m_CommandersGridType.SetSelected(type.Equals("enhanced") ? true : false);
        }

        private void _UpdateArenaDetails(ArenaScrollItem item = null)
        {
            string arenaEnvName = item.GetItemId();
            
            m_ArenaNameLabel.text = Utils.GetTranslation("General/Arena/" + arenaEnvName);

            // Locked arenas get a locked background variant; unlocked ones get the normal one, in
            // the "frontend" context.
            GameController.Instance.SetArenaBackground(arenaEnvName, !item.Locked, item.Locked, "frontend");

            m_PurchaseButton.gameObject.SetActive(item.Locked);

            // localize prc if locked
            if (item.Locked)
            {
                // Product ids are "arena_" plus the lowercased arena item, e.g. "Harbor" becomes
                // "arena_harbor"; the price text goes into the purchase button's first child.
                string purchase_id = "arena_" + m_ArenaScrollView.CurrentScrollItem.Item.ToLower();
                ProductMetadata pm = IAPController.Instance.GetProductMetadata(purchase_id);
                m_PurchaseButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = IAPController.Instance.GetLocalizedPriceString(pm);
            }

            // change interactable
            m_SelectArenaButton.interactable = !item.Locked;

            // Classic mode hides the commanders grid entirely; Commanders mode shows both, and the
            // classic grid is pointed at the item id plus "Classic" (e.g. "HarborClassic"), the
            // same id form OnArenaSelectedClicked builds.
            if (m_MenuArgs.SelectedGameMode == EGameMode.Classic)
            {
                m_ClassicGridType.SetDisabled(item.Locked);
                m_ClassicGridType.SetGridPreviewButtonColor(true, false);
                m_ClassicGridType.UpdateArenaDetails(item.Item);

                m_CommandersGridType.gameObject.SetActive(false);
            }
            else if (m_MenuArgs.SelectedGameMode == EGameMode.Commanders)
            {
                m_ClassicGridType.SetDisabled(item.Locked);
                m_CommandersGridType.SetDisabled(item.Locked);

                m_CommandersGridType.gameObject.SetActive(true);
                m_CommandersGridType.UpdateArenaDetails(item.Item);
                string arenaClassicItemId = item.Item + "Classic";
                m_ClassicGridType.UpdateArenaDetails(arenaClassicItemId);
            }
        }

        Sprite _LoadArenaBackground(string name)
        {
            Sprite sprite = null;
            // A cache hit returns the stored sprite; a miss loads it through ResourceManager in
            // the "frontend" context.
            if(m_CachedArenas.ContainsKey(name))
            {
                try
                {
                    m_CachedArenas.TryGetValue(name, out sprite);
                }
                catch (System.Exception)
                {
                    M.LogErrorF("UI.UIPlayerFeedback", "Error fetching cached element {0}. Reloading from resources.", name);
                }
            }
            else
            {
                sprite = ResourceManager.LoadArenaBackgroundTexture(name, name, "frontend");
            }
            
            return sprite;
        }

        public void OnPurchaseButtonClicked()
        {
            M.LogF("UI.ArenaSelectionMenu", "Clicked purchase button for arena {0}", m_ArenaScrollView.CurrentScrollItem.Item);

            string itemId = "";

            // Uses the same "arena_" plus lowercased id form as the price lookup, so the purchase
            // matches the displayed price.
            itemId = "arena_" + m_ArenaScrollView.CurrentScrollItem.Item.ToLower();
            IAPController.Instance.Purchase(itemId);
        }
        
        public void OnArenaSelectedClicked()
        {
            string arena = m_ArenaScrollView.CurrentScrollItem.Item;

            // The in-game background is set from the base arena name before any "Classic" suffix
            // is added.
            GameController.Instance.SetArenaBackground(arena, true, false, "ingame");
            if (m_SelectedGridType == "classic")
            {
                arena += "Classic";
            }
            m_MenuArgs.SelectedArenaId = arena;
            HeadToHeadMenu.Show(m_MenuArgs);
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
            // Called after the base handling so the main menu background replaces the arena
            // preview.
            GameController.Instance.SetMainMenuBackground(false, true);
        }

        /// <summary>
        /// Forcefully exits the current lobby and returns to main menu
        /// </summary>
        private void _ForceLobbyExit()
        {
            // The lobby is cleared first so the main menu does not start with a stale lobby.
            GameSparksService.Instance.gsChallengesHandler.SetCurrentLobby(null);
            MenuManager.Instance.ResetToMainMenu();
        }

        #region UTILS
        protected override void OnDisable()
        {
            base.OnDisable();
            // Emptying the cache on every disable means sprites are looked up again after the menu
            // is shown next time.
            _CleanUp();
        }

        private void _CleanUp()
        {
            m_CachedArenas.Clear();
        }
        #endregion UTILS

        #endregion HELPER METHODS
    }
}
