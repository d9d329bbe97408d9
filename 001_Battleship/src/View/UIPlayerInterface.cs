/*
 * Builds the local player's ability and end-turn buttons, then polls injected delegates every
 * frame to decide which buttons are enabled, highlighted or visible and what the instruction label
 * shows. A controller supplies callbacks and query delegates through the Set methods. SetupButtons
 * invokes the action delegate directly and reads the cost delegate if present, so both belong
 * before it; Update stays idle until SetupButtons finishes. Each button is named after its
 * EInterfaceAction, and both clicks and Update parse that name back. m_CurrentAction, chosen
 * through OnActionPressed, drives highlighting, the end-turn button and the instruction text.
 */
using UnityEngine;
using UnityEngine.UI;
using Battleship.Data;
using Battleship.Data.Descriptor;
using Battleship.UI;
using Battleship.Data.Action;
using TMPro;

namespace Battleship.View
{
    /// <summary>
    /// Manages the buttons to select each ability
    /// to be used during the gameplay
    /// </summary>
    public class UIPlayerInterface : MonoBehaviour
    {
		/// <summary>
		/// Replaced in SetupButtons by the "SwitchAbilities" child when running as a local
		/// multiplayer client.
		/// </summary>
		[SerializeField] private Transform			m_AbilitiesContainer			= null;
		[SerializeField] private Transform			m_ActionPanel					= null;
		[SerializeField] private Transform			m_Waiting						= null;

		private System.Action<EInterfaceAction>		m_OnInterfaceAction				= null;
		private System.Action<EInterfaceAction>		m_OnInterfaceSingleAction		= null;
		private System.Action						m_OnAcceptAction				= null;
		private System.Action						m_OnCancelAction				= null;

		/// <summary>
		/// SetupButtons maps index 0 to 4 to Mine, Sonar, Bomb, the fleet's special ability and
		/// EndTurn; any further index keeps SingleShot.
		/// </summary>
		[SerializeField] private Button[]			m_ActionButtons					= null;
		/// <summary>
		/// SetupButtons allocates one slot per button, and Update writes cost text only into
		/// non-null entries.
		/// </summary>
		private TextMeshProUGUI[]					m_ActionCostLabels				= null;
		[SerializeField] private Button				m_AcceptButton					= null;
		[SerializeField] private Button				m_CancelButton					= null;

		[SerializeField] private TextMeshProUGUI	m_StateLabel					= null;
		[SerializeField] private Image				m_StateIcon						= null;

		[SerializeField] private CanvasGroup		m_ActionPanelCanvasGroup		= null;

		[SerializeField] private GameObject			m_StateBackground				= null;
		[SerializeField] private GameObject			m_StateBackgroundController		= null;

		[SerializeField] private GameObject			m_AcceptController				= null;
		[SerializeField] private GameObject			m_CancelController				= null;

		/// <summary>
		/// These sprites and the bold outline materials are indexed by the playerIndex given to
		/// SetupButtons. m_OutlineMaterials is indexed by the current or flipped player index in
		/// Update. Each array needs an entry for every index used.
		/// </summary>
		[SerializeField] private Sprite[]			m_SwitchAbilityBackgroundSprites = null;

        [SerializeField] private Material[]		m_OutlineMaterials				= null;
        [SerializeField] private Material[]     m_BoldOutlineMaterials			= null;
		
		/// <summary>
		/// Taken from the index 4 button in SetupButtons. While it is null, the end-turn setters do
		/// nothing.
		/// </summary>
		private Button                              m_EndTurnButton					= null;

		/// <summary>
		/// Returns None when the action may be taken; any other code disables or hides the button
		/// in Update.
		/// </summary>
		public delegate GameLogic.Rules.EStateTransitionErrorCode IsActionAvailableDelegate(EInterfaceAction action);
		public delegate bool IsButtonAvailableDelegate();
		public delegate string GetActionInstructionsDelegate(EInterfaceAction action);
		public delegate Sprite GetActionIconDelegate(EInterfaceAction action);
		public delegate int GetActionCostDelegate(EInterfaceAction action);
		public delegate string GetActionDelegate(EInterfaceAction action);
		private IsActionAvailableDelegate		m_IsActionAvailable		= null;
		private IsButtonAvailableDelegate		m_IsAcceptAvailable		= null;
		private IsButtonAvailableDelegate		m_IsCancelAvailable		= null;
		private GetActionInstructionsDelegate	m_GetActionInstructions = null;
		private GetActionIconDelegate			m_GetActionIcon			= null;
		private GetActionCostDelegate			m_GetActionCost			= null;
		private GetActionDelegate				m_GetAction				= null;

		/// <summary>
		/// The selected action. SingleShot is both the default and the state Reset returns to, and
		/// the end-turn button is shown only while SingleShot is selected.
		/// </summary>
		private EInterfaceAction				m_CurrentAction			= EInterfaceAction.SingleShot;

		private System.Collections.Generic.Dictionary<EInterfaceAction, Button> m_ButtonsByAction = null;

        private int                             m_PlayerIndex               = -1;

		private bool							m_HideAbilityButtons	= false;

		private GamePlayer						m_LocalPlayer			= null;

        private bool m_UseSwitchAbilityButtons = false;

		private bool							m_ButtonsSetup          = false;
		/// <summary>
		/// m_EndTurnShowing is set once the show feedback is queued and cleared when EndTurn
		/// becomes unavailable. m_CanUpdateEndTurn is set when that feedback completes, and until
		/// then Update leaves the end-turn button alone.
		/// </summary>
		private bool							m_EndTurnShowing		= false;
		private bool							m_CanUpdateEndTurn		= false;

		/// <summary>
		/// Starts hidden. Show(false) also deactivates the end-turn button if one is already
		/// assigned.
		/// </summary>
		private void Awake()
		{
			Show(false);
		}

        public Button GetActionButton(int idx)
        {
            return m_ActionButtons[idx];
        }

		public Image stateIcon
		{
			get { return m_StateIcon; }
		}

		public CanvasGroup actionPanelCanvasGroup
		{
			get { return m_ActionPanelCanvasGroup; }
		}

		public bool EndTurnButtonShowing
		{
			get { return m_EndTurnButton.gameObject.activeSelf; }
		}

		/// <summary>
		/// Stores the player and allocates the per-button arrays before the hide check, so a hidden
		/// interface still has them. It then returns before wiring any button and leaves
		/// m_ButtonsSetup false, which keeps Update idle.
		/// </summary>
		public void SetupButtons(GamePlayer localPlayer, bool hideAbilityButtons, int playerIndex)
		{
			m_LocalPlayer			= localPlayer;

			m_HideAbilityButtons = hideAbilityButtons;

			m_ActionCostLabels = new TextMeshProUGUI[m_ActionButtons.Length];
			m_ButtonsByAction = new System.Collections.Generic.Dictionary<EInterfaceAction, Button>();
            m_PlayerIndex = playerIndex;

			if (m_HideAbilityButtons)
				return;

			// In switch mode every button but the last is replaced by the matching child of the
			// switch container. The last entry keeps its serialized reference; with five buttons,
			// that is the end-turn button.
			m_UseSwitchAbilityButtons = GameController.Instance.GetGame().ClientType == EClientType.LocalMultiplayerClient;
			if (m_UseSwitchAbilityButtons)
            {
                m_AbilitiesContainer.gameObject.SetActive(false);
                m_AbilitiesContainer = transform.Find("SwitchAbilities");
                m_AbilitiesContainer.Find("SelectAbilityInputIcon").gameObject.SetActive(false);
				m_AbilitiesContainer.GetComponent<Animator>().enabled = false;
                for (int i = 0; i < m_ActionButtons.Length-1; i++)
                {
					m_ActionButtons[i] = m_AbilitiesContainer.GetChild(i).GetComponent<Button>();
                }
			}

			for (int i = 0; i < m_ActionButtons.Length; i++)
			{
				EInterfaceAction	action = EInterfaceAction.SingleShot;
				string				actionName = "";
				AbilityDesc			desc = null;

                var btnComp = m_ActionButtons[i].GetComponent<Button>();
                switch (i)
				{
					case 0:
					{
                        btnComp.gameObject.SetActive(!hideAbilityButtons);
						desc = m_LocalPlayer.FindAbility("MN").descriptor;
						action = EInterfaceAction.Mine;
						break;
					}
					case 1:
					{
                        btnComp.gameObject.SetActive(!hideAbilityButtons);
						desc = m_LocalPlayer.FindAbility("SR").descriptor;
						action = EInterfaceAction.Sonar;
						break;
					}
					case 2:
					{
                        btnComp.gameObject.SetActive(!hideAbilityButtons);
						desc = m_LocalPlayer.FindAbility("BB").descriptor;
						action = EInterfaceAction.Bomb;
						break;
					}
					case 3:
					{
                        btnComp.gameObject.SetActive(!hideAbilityButtons);
						desc = Utils.GetSpecialAbilityFromFleetDescriptor(m_LocalPlayer.GetFleetDescriptor());//3 - Special
                        // Picks the first enum value from 6 to 19 whose mapped action type id the
                        // player has an ability for. If none matches, action stays SingleShot and
                        // the button gets no ability setup below.
                        for (int idState = 6; idState < 20; ++idState)
						{
							string actionTypeId = Battleship.GameLogic.Player.PlayerLogic.StateToActionTypeId(Battleship.GameLogic.Player.PlayerLogic.InterfaceActionToState((EInterfaceAction)idState));
							if (localPlayer.FindAbility(actionTypeId) != null)
							{
								action = (EInterfaceAction)idState;
								break;
							}
						}
						break;
					}
					case 4:
					{
						action = EInterfaceAction.EndTurn;
						m_EndTurnButton = btnComp;
						break;
					}
				}

				actionName = action.ToString();
				
				// The name is parsed back with Enum.Parse in OnActionPressed and Update, so it
				// must stay the enum name.
				btnComp.name = actionName;
				btnComp.onClick.RemoveAllListeners();
                // The listener captures this iteration's actionName, so each button reports its
                // own action.
                btnComp.onClick.AddListener(delegate { OnActionPressed(actionName); });

				// Only ability buttons get titles, costs and sprites; EndTurn and SingleShot keep
				// their prefab look.
				if (action != EInterfaceAction.EndTurn && action != EInterfaceAction.SingleShot)
				{
					string	actionTitle	= "";
					// -1 is passed to the button when no cost delegate is set.
					int		actionCost	= -1;

					if (!string.IsNullOrEmpty (actionName) && m_GetActionCost != null)
                    {
                        actionCost = m_GetActionCost.Invoke (action);
                    }

					if (desc != null)
					{
						// The translation key is "General/Ability/" followed by the descriptor
						// name.
						actionTitle = Utils.GetTranslation(string.Format("General/Ability/{0}", desc.name), false);
					}

                    // Invoked without a null check, so the action delegate must be set before any
                    // ability button is built.
                    string actionIconId = m_GetAction.Invoke(action);

                    BaseAbilityButton abilityButton = null;
                    if(m_UseSwitchAbilityButtons)
                        abilityButton = btnComp as SwitchAbilityButton;
                    else
                        abilityButton = btnComp as AbilityButton;
                    string iconColorId = (playerIndex == 0)? "" : "Orange";

                    if (m_UseSwitchAbilityButtons)
                    {
                        m_ActionButtons[i].transform.Find("Banner").GetComponent<Image>().sprite = m_SwitchAbilityBackgroundSprites[playerIndex];
                        m_ActionButtons[i].transform.Find("Banner").Find("AbilityName").GetComponent<TextMeshProUGUI>().fontSharedMaterial = m_BoldOutlineMaterials[playerIndex];
                    }

                    // Example: player index 1 with Mine outside switch mode loads
                    // "BtnOrangeMineOff" and "BtnMineDisabled"; in switch mode these become
                    // "BtnOrangeMineSwitchOff" and "BtnMineSwitchDisabled". The color part appears
                    // only in the enabled sprite name, and index 0 adds none.
                    Sprite buttonOn = ResourceManager.LoadAbilityTexture(string.Format("{0}{1}{2}{3}", "Btn", iconColorId, actionName, string.Format("{0}Off", m_UseSwitchAbilityButtons ? "Switch" : "")), actionIconId, "ingame");
                    Sprite buttonOff = ResourceManager.LoadAbilityTexture(string.Format("{0}{1}{2}", "Btn", actionName, string.Format("{0}Disabled", m_UseSwitchAbilityButtons ? "Switch" : "")), actionIconId, "ingame");
                    // The as-cast above yields null if the button is not the expected ability
                    // button type, so every ability slot must hold one.
                    abilityButton.Init(actionTitle, actionCost, action, buttonOn, buttonOff, false);

					if (m_UseSwitchAbilityButtons)
                        (abilityButton as SwitchAbilityButton).ChangeState(ESwitchAbilityState.Preview);
				}

				// Dictionary.Add throws on a repeated key, so each action may appear on only one
				// button.
				m_ButtonsByAction.Add(action,btnComp);
			}
            m_ButtonsSetup = true;
		}

		public void SetInterfaceActionCallback(System.Action<EInterfaceAction> callback)
		{
			this.m_OnInterfaceAction = callback;
		}

		public void SetInterfaceSingleActionCallback(System.Action<EInterfaceAction> callback)
		{
			this.m_OnInterfaceSingleAction = callback;
		}

		public void SetAcceptActionCallback(System.Action callback)
		{
			this.m_OnAcceptAction = callback;
		}

		public void SetCancelActionCallback(System.Action callback)
		{
			this.m_OnCancelAction = callback;
		}

		public void OnAccept()
		{
			if (m_OnAcceptAction != null)
				m_OnAcceptAction.Invoke();
		}

		public void OnCancel()
		{
			if (m_OnCancelAction != null)
				m_OnCancelAction.Invoke();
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

		public void SetGetActionIconDelegate(GetActionIconDelegate actionIconDelegate)
		{
			m_GetActionIcon = actionIconDelegate;
		}

		public void SetGetActionCostDelegate(GetActionCostDelegate actionCostDelegate)
		{
			m_GetActionCost = actionCostDelegate;
		}

		public void SetGetActionDelegate(GetActionDelegate actionDelegate)
		{
			m_GetAction = actionDelegate;
		}

		/// <summary>
		/// Shows or hides the ability container and action panel together. The end-turn button is
		/// always hidden here, and only Update or ForceEndTurnButtonState brings it back.
		/// </summary>
		public void Show(bool show)
		{
			m_AbilitiesContainer.gameObject.SetActive(show);
			SetActionPanelState(show);
			SetEndTurnButtonState(false);
		}

		public void ShowForfeit( Game game )
		{
		}

		private void _EndGame(Data.Game game)
		{
			ActionEndGame action = new ActionEndGame(game.GetOpponentForPlayer(game.GetLocalPlayer().playerId).playerId, game.GetLocalPlayer().playerId);
			game.ExecuteAction(action, true, true);
		}

		public void ShowEndGame(Game game)
		{
		}

		private void SetEndTurnButtonState(bool state)
		{
			if (m_EndTurnButton == null)
				return;

			if (m_EndTurnButton.gameObject.activeSelf != state)
				m_EndTurnButton.gameObject.SetActive(state);
		}

		/// <summary>
		/// Showing is allowed only while Update has marked the end-turn button as showing. For
		/// example, true with m_EndTurnShowing false leaves it hidden. Hiding always applies.
		/// </summary>
		public void ForceEndTurnButtonState(bool state)
		{
			if (state)
			{
				state &= m_EndTurnShowing;
			}

			if (m_EndTurnButton == null)
				return;
				
			if (m_EndTurnButton.gameObject.activeSelf != state)
				m_EndTurnButton.gameObject.SetActive(state);
		}

		public void SetAbilityButtonsState(bool state)
		{
			if (m_AbilitiesContainer.gameObject.activeSelf != state)
				m_AbilitiesContainer.gameObject.SetActive(state);
		}

		public void SetActionPanelState(bool state)
		{
			if (m_ActionPanel != null && m_ActionPanel.gameObject.activeSelf != state)
				m_ActionPanel.gameObject.SetActive(state);
		}

		/// <summary>
		/// Only x follows the grid placeholder; y and z keep the panel's own values.
		/// UIGameView.ShowGrid calls this with a holder position.
		/// </summary>
		public void SetActionPanelPosition(Vector3 gridPlaceholderPos)
		{
			if (m_ActionPanel != null)
				m_ActionPanel.transform.position = new Vector3(gridPlaceholderPos.x, m_ActionPanel.transform.position.y, m_ActionPanel.transform.position.z);
		}

		public void OnActionPressed(string action)
		{
			// Enum.Parse throws for a name that is not an EInterfaceAction member.
			m_CurrentAction = (EInterfaceAction)System.Enum.Parse(typeof(EInterfaceAction), action);

			if (m_OnInterfaceAction != null)
				m_OnInterfaceAction.Invoke(m_CurrentAction);
		}

		/// <summary>
		/// The button must be a BaseAbilityButton subclass for this cast to succeed; disabled
		/// buttons are ignored.
		/// </summary>
		public void OnActionPressAttempt(Button actionButton)
		{
			if (((BaseAbilityButton)(object)actionButton).Enabled)
			{
				OnActionPressed(actionButton.name);
			}
		}

		/// <summary>
		/// Unlike OnActionPressed, this leaves m_CurrentAction unchanged and only notifies the
		/// single-action callback.
		/// </summary>
		public void OnSingleActionPressed(string action)
		{
			EInterfaceAction setAction = (EInterfaceAction)System.Enum.Parse (typeof(EInterfaceAction), action);

			if (m_OnInterfaceSingleAction != null)
				m_OnInterfaceSingleAction.Invoke(setAction);
		}

		/// <summary>
		/// Clearing both flags makes the next frame in which EndTurn is available queue the show
		/// feedback again.
		/// </summary>
		public void Reset()
		{
			m_CurrentAction = EInterfaceAction.SingleShot;
			m_CanUpdateEndTurn = m_EndTurnShowing = false;
		}

		/// <summary>
		/// Returns null for an action that has no registered button.
		/// </summary>
		private Button _GetButtonByAction(EInterfaceAction action)
		{
			Button button = null;
			m_ButtonsByAction.TryGetValue(action, out button);
			return button;
		}

		private void Update()
		{
			if (!m_ButtonsSetup || m_HideAbilityButtons)
				return;

			// Accept and cancel appear only when their delegate is set and returns true.
			m_AcceptButton.gameObject.SetActive( m_IsAcceptAvailable != null && m_IsAcceptAvailable.Invoke());
			m_CancelButton.gameObject.SetActive( m_IsCancelAvailable != null && m_IsCancelAvailable.Invoke());

			for (int i = 0 ; i < m_ActionButtons.Length ; i++)
			{
				EInterfaceAction action = (EInterfaceAction)System.Enum.Parse (typeof(EInterfaceAction), m_ActionButtons[i].name);

				bool isActionButton = action != EInterfaceAction.SingleShot && action != EInterfaceAction.EndTurn;

				if (isActionButton && m_HideAbilityButtons)
					continue;

				if (m_ActionCostLabels[i] != null)
					m_ActionCostLabels[i].text = (m_GetActionCost == null) ? "" : m_GetActionCost(action).ToString();

				// The current action's button is highlighted and skips the availability check, so
				// its enabled state stays as last set.
				if (_GetButtonByAction(m_CurrentAction) == m_ActionButtons[i])
				{
					if( isActionButton )((BaseAbilityButton)(object)m_ActionButtons[i]).Highlight = true;
				}
				else
				{
					if( isActionButton )((BaseAbilityButton)(object)m_ActionButtons[i]).Highlight = false;

					// Without an availability delegate, ability buttons are disabled and the other
					// buttons are hidden.
					if (m_IsActionAvailable == null)
					{
						if (isActionButton)
							((BaseAbilityButton)(object)m_ActionButtons[i]).Enabled = false;
						else
							m_ActionButtons[i].gameObject.SetActive(false);
					}
					else
					{
						GameLogic.Rules.EStateTransitionErrorCode errorCode = m_IsActionAvailable(action);
						switch(errorCode)
						{
							case GameLogic.Rules.EStateTransitionErrorCode.None:
							{
								if (isActionButton)
									((BaseAbilityButton)(object)m_ActionButtons[i]).Enabled = true;
								else
								{
									// On the first available frame, the end-turn button is shown
									// through queued feedback whose callback sets
									// m_CanUpdateEndTurn. The FTUE lesson is added only after turn
									// 0, in Commanders mode, on the human's turn, with at least 2
									// energy.
									if (!m_EndTurnShowing)
									{
										FeedbackController.Instance
										                  .Append(new FeedbackShowEndTurnButton(m_EndTurnButton, true, 
										                                                        delegate
										{ 
											m_CanUpdateEndTurn = true;
										}
										));

										Battleship.Data.Game game = GameController.Instance.GetGame();
										
										//FTUE
										if(game.currentTurn > 0 && game.GameModifiers.GameMode == EGameMode.Commanders && game.currentPlayerTurn == game.GetHumanPlayerId() && game.GetHumanPlayer().Energy >= 2)
										{
											FeedbackController.Instance.Append(new FeedbackFTUELesson(Battleship.FTUE.EFTUEIds.EndTurn));
										}
										
										m_EndTurnShowing = true;
									}
									else
									{
										// Until that callback runs, later frames leave the
										// end-turn button untouched. After it runs, the button is
										// shown only while SingleShot is selected.
										if (!m_CanUpdateEndTurn)
											continue;

										bool showEndTurnButton = m_CurrentAction == EInterfaceAction.SingleShot;
											m_ActionButtons[i].gameObject.SetActive(showEndTurnButton);
									}

								}
								break;
							}
							// Any code other than None disables ability buttons, hides the rest
							// and clears m_EndTurnShowing, so the show feedback is queued again
							// once EndTurn is available.
							case GameLogic.Rules.EStateTransitionErrorCode.HasEnergyTransitionRule:
							case GameLogic.Rules.EStateTransitionErrorCode.HasMissedCellTransitionRule:
							case GameLogic.Rules.EStateTransitionErrorCode.HasHitCellTransitionRule:
							case GameLogic.Rules.EStateTransitionErrorCode.HasEnergyForAbilityTransitionRule:
							{
								if (isActionButton)
									((BaseAbilityButton)(object)m_ActionButtons[i]).Enabled = false;
								else
								{
									m_ActionButtons[i].gameObject.SetActive(false);
									
									m_EndTurnShowing = false;
								}
								break;
							}
							default:
							{
								if (isActionButton)
									((BaseAbilityButton)(object)m_ActionButtons[i]).Enabled = false;
								else
								{
									m_ActionButtons[i].gameObject.SetActive(false);
									
									m_EndTurnShowing = false;
								}
								break;
							}
						}
					}
				}
			}

			if (m_GetActionInstructions != null)
			{
				m_StateLabel.text = m_GetActionInstructions(m_CurrentAction);

                var game = GameController.Instance.GetGame();
                // Holds the current player's index, or 0 when there is none. It selects the
                // animator parameter and the label's outline material.
                int playerIndex = 0;
                if (game != null && game.GetCurrentPlayer() != null)
                    playerIndex = game.GetPlayerIndex(game.GetCurrentPlayer());

                // Selecting Mine outside the local multiplayer client flips the index (current
                // index 0 becomes 1), so the label uses the other player's outline. The client
                // instead sets an animator flag and keeps the index.
                if (m_CurrentAction == EInterfaceAction.Mine)
                {
                    if (game.ClientType == EClientType.LocalMultiplayerClient)
                        this.GetComponent<Animator>().SetBool("LMPlayerInterfaceMine", true);
                    else
                    {
                        playerIndex = 1 - playerIndex;
                        this.GetComponent<Animator>().SetInteger("PlayerIndex", playerIndex);
                    }
                }
                else
                {
					this.GetComponent<Animator>().SetBool("LMPlayerInterfaceMine", false);
                    this.GetComponent<Animator>().SetInteger("PlayerIndex", playerIndex);
                }

                m_StateLabel.fontSharedMaterial = m_OutlineMaterials[playerIndex];

                // The background is shown only when the instruction text is not empty.
                m_StateBackground.SetActive(m_StateLabel.text != "");
            }

			if (m_GetActionIcon != null)
			{
				Sprite icon = m_GetActionIcon(m_CurrentAction);
				// With an icon, the label shifts right and narrows to leave room for it. Without
				// one, it takes the wider default layout, which is also used when no icon delegate
				// is set.
				if (icon != null)
				{
                    m_StateIcon.sprite = icon;
                    m_StateIcon.gameObject.SetActive(true);
                    m_StateLabel.rectTransform.anchoredPosition = new Vector2(158f, 0f);
                    m_StateLabel.rectTransform.sizeDelta = new Vector2(502f, 90f);
                }
				else
				{
					m_StateIcon.gameObject.SetActive(false);
                    m_StateLabel.rectTransform.anchoredPosition = new Vector2(35f, 0f);

                    float textWidth = 615f;
                    m_StateLabel.rectTransform.sizeDelta = new Vector2(textWidth, 100f);
                }
			}
			else
			{
				m_StateIcon.gameObject.SetActive(false);
                m_StateLabel.rectTransform.anchoredPosition = new Vector2(35f, 0f);
                float textWidth = 615f;
                m_StateLabel.rectTransform.sizeDelta = new Vector2(textWidth, 100f);
			}
		}
    }
}
