/*
 * Drives the in-game action panel. The game side injects callbacks for presses and delegates that
 * answer availability, cost and instruction text. Update polls those delegates every frame to
 * show, hide or disable the action, accept and cancel buttons. Button handlers pass an
 * EInterfaceAction name as a string, which is parsed and forwarded. The class also shows the
 * end-game stats, and on an opponent forfeit it either gives the opponent AI logic or runs an
 * end-game action.
 */
using System;
using Battleship.Data;
using Battleship.Data.Action;
using Battleship.GameLogic.Rules;
using Battleship.View;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.Prototyping
{
    public class PlayerInterface : MonoBehaviour
    {
        /// <summary>
        /// Returns None when an action can be used; a few specific codes show the button but
        /// disabled, and any other code hides it.
        /// </summary>
        public delegate EStateTransitionErrorCode IsActionAvailableDelegate(EInterfaceAction action);

        public delegate bool IsButtonAvailableDelegate();

        public delegate string GetActionInstructionsDelegate(EInterfaceAction action);
        
        public delegate int GetActionCostDelegate(EInterfaceAction action);
        
        /// <summary>
        /// Start reads this many buttons and sizes the cost labels to match, while Update walks all
        /// of m_ActionButtons, so the array must hold exactly this many buttons, ordered so that
        /// index i is the button for EInterfaceAction value i.
        /// </summary>
        private const int ActionButtonCount = 20;

        [SerializeField] private Transform m_Container;
        [SerializeField] private Transform m_Waiting;

        /// <summary>
        /// The first callback also makes the action current; the single-action callback leaves
        /// m_CurrentAction unchanged.
        /// </summary>
        private Action<EInterfaceAction> m_OnInterfaceAction;
        private Action<EInterfaceAction> m_OnInterfaceSingleAction;
        private Action m_OnAcceptAction;
        private Action m_OnCancelAction;

        [SerializeField] private Button[] m_ActionButtons;
        private Text[] m_ActionCostLabels;
        [SerializeField] private Button m_AcceptButton;
        [SerializeField] private Button m_CancelButton;
        [SerializeField] private Text m_StateLabel;
        [SerializeField] private EndGameStats m_EndGameStats;
        [SerializeField] private OpponentForfeitedPopup m_OpponentForfeitedPopup;

        private IsActionAvailableDelegate m_IsActionAvailable;
        private IsButtonAvailableDelegate m_IsAcceptAvailable;
        private IsButtonAvailableDelegate m_IsCancelAvailable;
        private GetActionInstructionsDelegate m_GetActionInstructions;
        private GetActionCostDelegate m_GetActionCost;

        /// <summary>
        /// The current action's button is hidden in Update; Reset returns it to SingleShot.
        /// </summary>
        private EInterfaceAction m_CurrentAction = EInterfaceAction.SingleShot;

        void Awake()
        {
            // Hides the panel without touching the waiting indicator.
            Show(false, false);
        }

        void Start()
        {
            m_ActionCostLabels = new Text[ActionButtonCount];
            for (int i = 0; i < ActionButtonCount; i++)
            {
                // Buttons with no "Cost" child keep a null label, and Update skips them.
                Transform costTransform = m_ActionButtons[i].transform.Find("Cost");
                if (costTransform != null)
                {
                    m_ActionCostLabels[i] = costTransform.GetComponent<Text>();
                }
            }
        }

        public void SetInterfaceActionCallback(Action<EInterfaceAction> callback)
        {
            m_OnInterfaceAction = callback;
        }

        public void SetInterfaceSingleActionCallback(Action<EInterfaceAction> callback)
        {
            m_OnInterfaceSingleAction = callback;
        }

        public void SetAcceptActionCallback(Action callback)
        {
            m_OnAcceptAction = callback;
        }

        public void SetCancelActionCallback(Action callback)
        {
            m_OnCancelAction = callback;
        }

        public void OnAccept()
        {
            m_OnAcceptAction?.Invoke();
        }

        public void OnCancel()
        {
            m_OnCancelAction?.Invoke();
        }

        public void SetIsActionAvailableDelegate(IsActionAvailableDelegate actionAvailableDelegate)
        {
            m_IsActionAvailable = actionAvailableDelegate;
        }

        public void SetIsAcceptAvailableDelegate(IsButtonAvailableDelegate buttonAvailableDelegate)
        {
            m_IsAcceptAvailable = buttonAvailableDelegate;
        }

        public void SetIsCancelAvailableDelegate(IsButtonAvailableDelegate buttonAvailableDelegate)
        {
            m_IsCancelAvailable = buttonAvailableDelegate;
        }

        public void SetGetActionInstructionsDelegate(GetActionInstructionsDelegate actionInstructionsDelegate)
        {
            m_GetActionInstructions = actionInstructionsDelegate;
        }

        public void SetGetActionCostDelegate(GetActionCostDelegate actionCostDelegate)
        {
            m_GetActionCost = actionCostDelegate;
        }

        public void Show(bool show, bool showWaiting = true)
        {
            m_Container.gameObject.SetActive(show);
            // When showWaiting is true, the waiting indicator is always the opposite of the panel.
            if (showWaiting)
            {
                m_Waiting.gameObject.SetActive(!show);
            }
        }
        
        public void ShowForfeit(Game game)
        {
            // The guard stops the popup from being shown again while it is already open.
            if (m_OpponentForfeitedPopup.gameObject.activeSelf == false)
            {
                m_OpponentForfeitedPopup.gameObject.SetActive(true);
                m_OpponentForfeitedPopup.Show(game, _ContinueWithAI, _EndGame);
            }
        }

        void _ContinueWithAI(Game game)
        {
            m_OpponentForfeitedPopup.gameObject.SetActive(false);
            
            GamePlayer currentPlayer = game.GetLocalPlayer();
            GamePlayer opponentPlayer = game.GetOpponentForPlayer(currentPlayer.playerId);
            // Re-shows the panel only when it is not the opponent's turn; then the opponent is
            // switched to AI logic and resolved at once, so the game continues.
            if (game.currentPlayerTurn != opponentPlayer.playerId)
            {
                Show(true);
            }
            opponentPlayer.SetAIPlayerLogic();
            opponentPlayer.Resolve(game);
        }
        
        void _EndGame(Game game)
        {
            m_OpponentForfeitedPopup.gameObject.SetActive(false);

            GamePlayer currentPlayer = game.GetLocalPlayer();
            GamePlayer opponentPlayer = game.GetOpponentForPlayer(currentPlayer.playerId);
            ActionEndGame action = new ActionEndGame(opponentPlayer.playerId, currentPlayer.playerId);
            game.ExecuteAction(action, true, true);
        }

        public void ShowEndGame(Game game)
        {
            // Opens the end-game stats only once, while they are not already active.
            if (m_EndGameStats.gameObject.activeSelf == false)
            {
                m_EndGameStats.gameObject.SetActive(true);
                m_EndGameStats.GetComponent<EndGameStats>().Show(game);
            }
        }

        public void OnActionPressed(string action)
        {
            // Enum.Parse needs an exact, case-sensitive member name; any other string throws
            // ArgumentException.
            m_CurrentAction = (EInterfaceAction)Enum.Parse(typeof(EInterfaceAction), action);
            m_OnInterfaceAction?.Invoke(m_CurrentAction);
        }

        public void OnSingleActionPressed(string action)
        {
            // Does not change m_CurrentAction, so the pressed action's button stays visible.
            EInterfaceAction interfaceAction = (EInterfaceAction)Enum.Parse(typeof(EInterfaceAction), action);
            m_OnInterfaceSingleAction?.Invoke(interfaceAction);
        }

        public void Reset()
        {
            m_CurrentAction = EInterfaceAction.SingleShot;
        }

        private void Update()
        {
            m_AcceptButton.gameObject.SetActive(m_IsAcceptAvailable != null && m_IsAcceptAvailable());
            m_CancelButton.gameObject.SetActive(m_IsCancelAvailable != null && m_IsCancelAvailable());

            for (int i = 0; i < m_ActionButtons.Length; ++i)
            {
                if (m_ActionCostLabels[i] != null)
                {
                    // Without a cost delegate, the cost text is cleared.
                    m_ActionCostLabels[i].text = m_GetActionCost == null ? string.Empty : m_GetActionCost((EInterfaceAction)i).ToString();
                }
                
                // The selected action's button is hidden, whatever its availability.
                if ((int)m_CurrentAction == i)
                {
                    m_ActionButtons[i].gameObject.SetActive(false);
                }
                else if (m_IsActionAvailable != null)
                {
                    switch (m_IsActionAvailable((EInterfaceAction)i))
                    {
                        case EStateTransitionErrorCode.None:
                            m_ActionButtons[i].gameObject.SetActive(true);
                            m_ActionButtons[i].interactable = true;
                            break;
                        // These codes show the button but block it, while the action's condition
                        // is unmet.
                        case EStateTransitionErrorCode.HasEnergyTransitionRule:
                        case EStateTransitionErrorCode.HasMissedCellTransitionRule:
                        case EStateTransitionErrorCode.HasHitCellTransitionRule:
                        case EStateTransitionErrorCode.HasEnergyForAbilityTransitionRule:
                            m_ActionButtons[i].gameObject.SetActive(true);
                            m_ActionButtons[i].interactable = false;
                            break;
                        default:
                            m_ActionButtons[i].gameObject.SetActive(false);
                            break;
                    }
                }
                else
                {
                    // Without an availability delegate, every action button is hidden.
                    m_ActionButtons[i].gameObject.SetActive(false);
                }
            }

            // Without an instructions delegate, the label keeps its last text.
            if (m_GetActionInstructions != null)
            {
                m_StateLabel.text = m_GetActionInstructions(m_CurrentAction);
            }
        }
    }
}
