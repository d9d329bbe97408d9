/*
 * Lets the player browse commanders in a scroll view, buy locked ones and choose which one to
 * equip. Setup locates the user's equipped commander in the commander list, selects it and marks
 * it as equipped. Clicks refresh the details panel and buttons, and the lock/change buttons commit
 * the scrolled-to commander into m_CurrentSelectedCommander. That choice is written to the user by
 * _SaveInfo on Hide or on disable. Purchase results arrive through IAPController events subscribed
 * in OnEnable and removed in OnDisable.
 */
using Battleship.Data;
using FENLEREN;
using FENLEREN.Analytics;
using FENLEREN.Debugging;
using FENLEREN.Purchasing;
using UnityEngine;
using UnityEngine.UI;
using M = FENLEREN.Debugging.M;

namespace Battleship.UI.MenuSystem
{
    /// <summary>
    /// This menu allows the player to select which commander to use in the Commanders game type
    /// - Channels a custom scroll view of the available commanders
    /// </summary>
    public class CommanderSelectionMenu : Menu<CommanderSelectionMenu>
    {
        #region FIELDS
        /// <summary>
        /// Same MenuArgs instance the caller passed in; Setup forces its game mode to Commanders,
        /// so later menus see that mode.
        /// </summary>
        private MenuArgs m_MenuArgs;

        //*** CommanderScrollView Specific ***/
        [SerializeField]
        private CommanderDetails m_CommanderDetails;

        [SerializeField]
        private CommanderScrollView m_CommanderScrollView;
        [SerializeField]
        private CommanderScrollItem m_CommanderScrollItemPrefab;

        [SerializeField]
        private Button m_BackButton;
        [SerializeField]
        private Button m_CommanderChangeButton;
        [SerializeField]
        private Button m_CancelChangeButton;
        [SerializeField]
        private Button m_CommanderLockButton;
        [SerializeField]
        private Button m_PurchaseCommanderButton;

        [SerializeField]
        private GameObject m_Background;

        private string[] m_Commanders;
        /// <summary>
        /// Recomputed on every Setup and passed to the scroll view only when it is first
        /// initialised.
        /// </summary>
        private int m_DefaultIndex;
        
        /// <summary>
        /// The committed commander; becomes null after _SaveInfo writes it, until the next Setup
        /// reassigns it.
        /// </summary>
        private string m_CurrentSelectedCommander;
        #endregion FIELDS

        #region PUBLIC METHODS
        public static void Show(MenuArgs args)
        {
            Open(args);

            // Logged after Open on every Show, so each entry into the screen is one analytics
            // event.
            AnalyticsEvent ae = new AnalyticsEvent("CommanderSelectionEnter");
            AnalyticsSystem.Instance.LogEvent(ae);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            
            // These subscriptions pair with the removals in OnDisable so that enable and disable
            // cycles do not stack handlers.
            IAPController.Instance.OnPurchaseSucceeded += _OnPurchaseSuccess;
            IAPController.Instance.OnPurchaseFailed += _OnPurchaseFailed;
        }

        private void OnSteamResizeDone()
        {
            GetComponent<Animator>().enabled = false;
        }

        protected override void Setup()
        {
            m_MenuArgs = m_BaseArgs as MenuArgs;
            m_MenuArgs.SelectedGameMode = EGameMode.Commanders;

            // Reset before the scan so an index from an earlier open cannot survive when the
            // equipped commander is no longer listed.
            m_DefaultIndex = 0;

            string previousCommander = AppController.Instance.User.equipedCommanderId;
            
            // The commander list is loaded only on the first Setup. The default index is computed
            // on every open from the equipped commander. If the equipped commander is
            // not in the list, index 0 is used.
            if (m_Commanders == null)
            {
                m_Commanders = DataStore.ListPossibleCommanders();
                for (int i = 0; i < m_Commanders.Length; i++)
                {
                    // The scan does not stop at a match, so with duplicate ids the last match
                    // wins.
                    if (previousCommander == m_Commanders[i])
                    {
                        m_DefaultIndex = i;
                    }
                }

                // Subscribed only in the first-load branch, so reopening does not add a second
                // click handler.
                m_CommanderScrollView.OnItemClicked += _OnCommanderClicked;
                // Indexing position 0 means the commander list must not be empty.
                m_CurrentSelectedCommander = m_Commanders[m_DefaultIndex];
            }
            else
            {
                for (int i = 0; i < m_Commanders.Length; i++)
                {
                    if (previousCommander == m_Commanders[i])
                    {
                        m_DefaultIndex = i;
                    }
                }
                m_CurrentSelectedCommander = m_Commanders[m_DefaultIndex];
            }

            if (!m_CommanderScrollView.IsLoaded())
            {
                m_CommanderScrollView.Init(m_CommanderScrollItemPrefab, m_Commanders, m_DefaultIndex, false);
            }

            // Marks the equipped commander in the view before sorting, so the sort can take the
            // equipped state into account.
            m_CommanderScrollView.SetEquippedCommander(m_CurrentSelectedCommander);
            m_CommanderScrollView.Sort();
            
            _UpdateState();
        }

        
        private void _OnCommanderClicked(CommanderScrollItem obj)
        {
            m_CommanderDetails.ShowDetails(obj.Item, m_MenuArgs.SelectedGameMode, true, obj.Locked);
            // The change button appears only for an unlocked commander that differs from the
            // committed one; locked ones show the purchase button instead.
            m_CommanderChangeButton.gameObject.SetActive(m_CurrentSelectedCommander != obj.Item && !obj.Locked);
            
            m_PurchaseCommanderButton.gameObject.SetActive(obj.Locked);

            _UpdateState();
        }
        
        public override void Unload()
        {
            base.Unload();
            m_CommanderScrollView.Unload();
        }

        public static void Hide()
        {            
            // save equipped commander
            Instance._SaveInfo();
            // Saving runs before Close; _SaveInfo then clears the field, so the second call from
            // OnDisable does nothing.
            Close();

        }

        protected override void OnDisable()
        {
            base.OnDisable();
            _SaveInfo();

            // Checked because the purchase controller may already be gone, for example while the
            // scene is being torn down.
            if (IAPController.Instance != null)
            {
                IAPController.Instance.OnPurchaseSucceeded -= _OnPurchaseSuccess;
                IAPController.Instance.OnPurchaseFailed -= _OnPurchaseFailed;
            }
        }
        #endregion PUBLIC METHODS

        #region HELPER METHODS
        private void _SaveInfo()
        {
            if (m_CurrentSelectedCommander != null && AppController.Instance != null)
            {
                // Writes the committed id to the user, then clears it so a repeat call cannot save
                // it again.
                AppController.Instance.User.SetEquipedCommander(m_CurrentSelectedCommander);
                m_CurrentSelectedCommander = null;
            }
        }
        
        private void _UpdateState()
        {
            m_CancelChangeButton.gameObject.SetActive(false);
            // Evaluated against the scroll view's current item, so after any click, cancel or
            // commit the change button tracks the commander in view.
            m_CommanderChangeButton.gameObject.SetActive(m_CurrentSelectedCommander != m_CommanderScrollView.CurrentScrollItem.Item && !m_CommanderScrollView.CurrentScrollItem.Locked);
            m_CommanderScrollView.gameObject.SetActive(true);

            // The lock button's container stays visible while the button itself is hidden; its
            // interactable flag still follows the item's locked state.
            m_CommanderLockButton.transform.parent.gameObject.SetActive(true);
            m_CommanderLockButton.gameObject.SetActive(false);
            m_CommanderLockButton.interactable = !m_CommanderScrollView.CurrentScrollItem.Locked;
        }
        

        /// <summary>
        /// Event raised from result of a purchase from IAPController
        /// </summary>
        /// <param name="pm">Product metadata</param>
        /// <param name="reason">Reason of the failure</param>
        private void _OnPurchaseFailed(ProductMetadata pm, string reason)
        {
            // Only a result for the commander currently in view re-enables the button; events for
            // other products are ignored.
            string purchase_id = "commander_" + m_CommanderScrollView.CurrentScrollItem.Item.ToLower();
            if (pm.product_id == purchase_id)
            {
                m_PurchaseCommanderButton.interactable = true;
            }
        }

        /// <summary>
        /// Event raised from result of a purchase from IAPController
        /// </summary>
        /// <param name="pm">Product metadata</param>
        /// <param name="startupCheck">Was this done during startup check?</param>
        private void _OnPurchaseSuccess(ProductMetadata pm, bool startupCheck)
        {
            string purchase_id = "commander_" + m_CommanderScrollView.CurrentScrollItem.Item.ToLower();
            if (pm.product_id == purchase_id)
            {
                m_PurchaseCommanderButton.interactable = true;
                // Re-runs the click handling for the current item so details, lock state and
                // buttons are rebuilt after the purchase.
                _OnCommanderClicked(m_CommanderScrollView.CurrentScrollItem);
            }
        }
        #endregion HELPER METHODS

        #region CALLBACKS
        public void OnPurchaseButtonPressed()
        {
            // Disabled here until the matching success or failure event turns it back on, which
            // blocks repeat purchase requests.
            m_PurchaseCommanderButton.interactable = false;
            IAPController.Instance.Purchase("commander_" + m_CommanderScrollView.CurrentScrollItem.Item.ToLower());
        }

        public void OnCancelChangeButtonPressed()
        {
            // Scrolls back to the committed commander without changing what gets saved.
            m_CommanderScrollView.SetSelectedCommander(m_CurrentSelectedCommander);

            _UpdateState();
        }

        public void OnChangeButtonPressed()
        {
            OnLockCommanderClicked();
        }
        
        public void OnLockCommanderClicked()
        {
            // Commits the commander in view; the user record is updated only later, by _SaveInfo.
            m_CurrentSelectedCommander = m_CommanderScrollView.CurrentScrollItem.Item;
            m_CommanderScrollView.SetEquippedCommander(m_CurrentSelectedCommander);

            _UpdateState();
        }
        #endregion CALLBACKS
    }
}
