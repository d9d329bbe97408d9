/*
 * Runs the fleet deployment screen, where the human player places ships on a grid before a match.
 * Setup, or _LMSetup for local multiplayer, builds one ship view per fleet entry and auto-deploys
 * five of them. While the player is not ready, Update revalidates placement through
 * HighlightErrors every frame and turns press, drag and release input into moving, rotating,
 * docking and undocking ships. m_Ships and the m_PlayerDeployView slots share indices, and a
 * slot's docked flag decides whether its ship counts as deployed. Pressing ready commits the
 * placed ships to the player's fleet and grid, then either opens gameplay directly (Solo) or
 * reports readiness to the matchmaking service, whose callback starts a countdown into
 * GameplayMenu.
 */
using System.Collections;
using TMPro;
using FENLEREN;
using FENLEREN.Analytics;
using FENLEREN.Debugging;
using FENLEREN.Utils;
using UnityEngine;
using Battleship.Data;
using Battleship.Audio;
using Battleship.View;
using Battleship.Data.Descriptor;
using Battleship.Data.Logic;
using Battleship.View.Deploy;
using Battleship.View.Grid;
using Battleship.GameSparks;
using static Battleship.GameSparks.GSMatchmaking;
using Battleship.UI.Elements;
using GameSparks.Core;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

namespace Battleship.UI.MenuSystem
{
	public class FleetDeploymentMenu : Menu<FleetDeploymentMenu>
	{
		#region MenuSpecific

		/// <summary>
		/// Filled in Setup by casting m_BaseArgs; almost every later method reads it, so it must be
		/// set before any of them runs.
		/// </summary>
		MenuArgs m_MenuArgs;

		[Header("Menu Specific")]
		[SerializeField] TextMeshProUGUI		m_NameLabel;
		[SerializeField] Image					m_PlayerCommanderAvatar;
		[SerializeField] LifeBar				m_Lifebar;
		[SerializeField] Transform				m_GridHeader;
		[SerializeField] TextMeshProUGUI		m_DeployedShipsLabel;
		[SerializeField] UIGridView				m_GridView;
		[SerializeField] Transform				m_PlayerDeployViewContainer;
		[SerializeField] UIPlayerDeployView		m_PlayerDeployView;
		[SerializeField] AbilitiesCostPanel     m_AbilitiesCostPanel;
		[SerializeField] Transform				m_GridContainer;
		[SerializeField] Button					m_ReadyButton;
		[SerializeField] Button					m_RearrangeButton;
		[SerializeField] Image					m_PlayerReadyCheck;
		[SerializeField] Image					m_OpponentReadyCheck;
		[SerializeField] TextMeshProUGUI		m_CountdownLabel;
		[SerializeField] Image					m_OpponentCommanderAvatar;
		[SerializeField] TextMeshProUGUI		m_OpponentNameLabel;
		[SerializeField] TextMeshProUGUI		m_OpponentStateLabel;
		/// <summary>
		/// When the player is ready, entries with a CanvasGroup are dimmed to half alpha and the
		/// rest are deactivated. Setup overwrites index 1 with the grid's ship layer, so the array
		/// needs at least two entries.
		/// </summary>
		[SerializeField] Transform[]			m_PlayerReadyDisabledComponents;
		[SerializeField] TextMeshProUGUI		m_MoveInstructionLabel;
		[SerializeField] TextMeshProUGUI		m_RotateInstructionLabel;
		[SerializeField] Image					m_MoveIcon;
		[SerializeField] Image					m_RotateIcon;
		[SerializeField] Sprite					m_MoveSpriteMobile;
		[SerializeField] Sprite					m_MoveSpriteSteam;
		[SerializeField] Sprite					m_RotateSpriteMobile;
		[SerializeField] Sprite					m_RotateSpriteSteam;
		[SerializeField] Sprite					m_HoverSprite;

		/// <summary>
		/// When true, only the fleet's ships array is used, the slot panel is hidden and the grid
		/// sits at x 0. When false, allShips is used, the slots are shown and a ship dragged off
		/// the grid floats and docks back into its slot.
		/// </summary>
		bool						classicRearrange = true;
		UIPlayerShipView			m_SelectedShip;
		/// <summary>
		/// Offset from the pointer to the grabbed ship's local position, taken at pointer down, so
		/// a ship floating off the grid keeps the same spot under the pointer.
		/// </summary>
		Vector3						m_SelectedShipDisPosition;
		/// <summary>
		/// Ship-local id of the compartment that was grabbed. It is rotated and subtracted from the
		/// hovered cell so that this compartment, not the ship origin, follows the pointer.
		/// </summary>
		Coord						m_SelectedShipCompartmentOffset;
		/// <summary>
		/// Set once the pointer moves more than 10 pixels from where it went down. It separates a
		/// drag (move) from a tap (rotate or slot toggle) on release.
		/// </summary>
		bool						m_Dragging;
		Vector3						m_MouseStartPosition;
		UIPlayerShipSlot			m_SelectedSlot;
		Game						m_Game;
		GamePlayer					m_Player;
		/// <summary>
		/// Cached grid container x used in non-classic layout; 0 means it has not been captured
		/// yet.
		/// </summary>
		float m_GridContainerXOffset;
		bool						m_Ready;
		/// <summary>
		/// True only if the last press did not start over a UI object; Update ignores all grid
		/// input while it is false.
		/// </summary>
		bool						m_IsPointerActive;

		Coroutine m_CountdownRoutine;
		/// <summary>
		/// This counter and the next two are sent with the "FleetDeployed" analytics event in
		/// _SetReady.
		/// </summary>
		int m_NumMoves;
		int m_NumRotations;
		int m_NumRearranges;
		/// <summary>
		/// While true, the ready button stays disabled and the move instruction uses the
		/// "Text/Place" key.
		/// </summary>
		bool holdingShip;
		int m_GamePlayerIndex;
		/// <summary>
		/// Index i here and slot i in m_PlayerDeployView describe the same ship. The list is filled
		/// in Setup and emptied by CleanUp.
		/// </summary>
		List<UIPlayerShipView>	m_Ships = new List<UIPlayerShipView>();

		#endregion

		#region Menu

		new public static void Show(MenuArgs args)
		{
			Open(args);
		}

		new public static void Hide()
		{
			// The countdown runs on CoroutineExecutor rather than on this menu, so closing the
			// menu alone would not stop it and its callback could still open gameplay.
			Instance._StopCountdownRoutine();
			Close();
		}

		#endregion // Menu

		#region Monobehaviour

		protected override void OnEnable()
		{
			base.OnEnable();
		}

		protected override void OnDisable()
		{
			base.OnDisable();
		}
		#endregion // Monobehaviour

		//called in Hide()
		private void _StopCountdownRoutine()
		{
			// Only _OnChallengeStarted stores a routine; clearing the handle makes repeated calls
			// harmless.
			if (m_CountdownRoutine != null)
			{
				CoroutineExecutor.Instance.StopCoroutine(m_CountdownRoutine);
				m_CountdownRoutine = null;
			}
		}

		void OnSteamResizeDone()
		{
			// Turns off this object's Animator so it stops updating the menu.
			GetComponent<Animator>().enabled = false;
		}

		#region Local Multiplayer

		#region Variables

		[Header("Local Multiplayer")]
		[SerializeField] Transform m_PlayerContainer;
		[SerializeField] Transform m_OpponentContainer;
		[SerializeField] Transform m_LMWaitingContainer;
		[SerializeField] GameObject m_LocalMultiplayerContainer;

		[SerializeField] TextMeshProUGUI m_ArenaNameLabel;

		[SerializeField] GridPreview m_GridPreview;

		[SerializeField] PlayerBanner[] m_LMPlayerBanners;

		[SerializeField] AbilitiesCostPanel[] m_LMPlayerAbilityPanels;
		[SerializeField] SpecialAbilityInfo[] m_LMSpecialAbilityInfo;

		/// <summary>
		/// Set only by _LMSetup. Update copies its LMSyncState into m_LMLobbySynced, which gates
		/// the ready button for a local multiplayer client.
		/// </summary>
		Lobby m_CurrentLobby;
		bool m_Valid;
		bool m_LMLobbySynced;

		#endregion

		#region Methods

		/// <summary>
		/// Local multiplayer variant of Setup. It builds the grid, slots and ship views the same
		/// way but hides both player containers, shows header child 2, passes no cost panel and
		/// skips the life bar. It ends by asking the service to move the lobby into the Deploy
		/// phase.
		/// </summary>
		private void _LMSetup()
		{
			m_Game = m_MenuArgs.Game;
			m_Ready = false;
			m_IsPointerActive = false;

			m_CurrentLobby = GameSparksService.Instance.gsChallengesHandler.GetCurrentLobby();

			M.LogF("DeployMenu", "game is null: {0}", m_Game == null);
			if (m_Game != null)
			{
				m_PlayerContainer.gameObject.SetActive(false);
				m_OpponentContainer.gameObject.SetActive(false);

				m_Player = m_Game.GetHumanPlayer();
				m_GamePlayerIndex = m_Game.GetHumanPlayerIndex();
				M.LogF("DeployMenu", "m_Player: {0} {1}", m_Player.playerdisplayName, m_Player.commanderId);

				if (m_Game.GameModifiers.Variation != EVariation.Solo)
				{
					GameSparksService.Instance.SetGamePlayer(m_Player);
					M.LogF("DeployMenu", "gameplayer was set");
				}

				m_GridView.Construct(0, true, m_Player, EClientType.Standalone, m_GamePlayerIndex);
                m_PlayerDeployView.Init(m_Player, null, classicRearrange, m_Game.GameModifiers.DynamicAbilityCosts);

				m_Game.UIGameView.DeployGridView = m_GridView;
				m_Game.UIGameView.DeploySlotsView = m_PlayerDeployView;

				// Header children: 0 is for non-classic layout, 1 for classic and 2 for local
				// multiplayer.
				m_GridHeader.GetChild(0).gameObject.SetActive(false);
				m_GridHeader.GetChild(1).gameObject.SetActive(false);
				m_GridHeader.GetChild(2).gameObject.SetActive(true);

				m_LMWaitingContainer.gameObject.SetActive(false);

				FleetDesc playerFleetDesc = DataStore.LoadFleetDesc(m_Player.fleetDescId);

				ShipDesc[] shipDescs = playerFleetDesc.ships;

				if (!classicRearrange)
				{
					shipDescs = playerFleetDesc.allShips;
				}

				// One view per ship description. Each view takes its description from slot i of
				// the deploy view, so the slots must cover every index, and i becomes the view's
				// index.
				for (int i = 0; i < shipDescs.Length; ++i)
				{
					UIPlayerShipView shipView = UIPlayerShipView.Create(m_GridView.m_ShipLayer);

					shipView.Init(m_GridView, m_PlayerDeployView[i].shipDesc, i);
					// Views start detached, hidden and floating; PerformAutoDeploy then chooses
					// which five are placed.
					shipView.Detach();
					shipView.EnableRender(false);
					shipView.SetFloating(true);

					m_Ships.Add(shipView);
				}

				PerformAutoDeploy();

				// The CanvasGroup lets _SetReady dim the ship layer by alpha instead of
				// deactivating it, because the next line places that layer in the ready-disabled
				// list.
				m_GridView.m_ShipLayer.gameObject.AddComponent<CanvasGroup>();

				m_PlayerReadyDisabledComponents[1] = m_GridView.m_ShipLayer;

				_SetInstructionTexts();
				GameController.Instance.SetGame(m_Game);

				Lobby currentLobby = GameSparksService.Instance.gsChallengesHandler.GetCurrentLobby();
				// The lobby is marked as being in Deploy only when the callback reports success;
				// until then a client cannot press ready.
				GameSparksService.Instance.gsChallengesHandler.UpdateLMLobbyPhase
				(currentLobby.Id, EMatchmakingSyncLM.Deploy, false, 
					_OnUpdateLMLobbyPhaseCallback);
			}
		}

		private void _OnUpdateLMLobbyPhaseCallback(int retCode, GSData data)
		{
			M.Log("FleetDeploymentMenu", "LM host lobby sync callback");
			// A negative return code is treated as failure and leaves the lobby's sync state
			// unchanged.
			if (retCode >= 0)
			{
				GameSparksService.Instance.gsChallengesHandler.GetCurrentLobby().LMSyncState = EMatchmakingSyncLM.Deploy;
			}
		}
		#endregion

		#endregion

		protected override void Setup()
		{
			// If the base args are not MenuArgs, this yields null and the next line throws.
			m_MenuArgs = m_BaseArgs as MenuArgs;

			M.LogF("DeployMenu", "host: {0}", m_MenuArgs.HostId);
			if (m_MenuArgs.SelectedVariation == EVariation.LocalMultiplayer)
			{
				_LMSetup();
				return;
			}

			m_Game = m_MenuArgs.Game;
			m_Ready = false;
			m_IsPointerActive = false;

			m_PlayerReadyCheck.gameObject.SetActive(false);

			M.LogF("DeployMenu", "game is null: {0}", m_Game == null);
			if (m_Game != null)
			{
				m_Player = m_Game.GetHumanPlayer();
				m_GamePlayerIndex = m_Game.GetHumanPlayerIndex();

				// Falls back to the local player when the game reports no human player.
				if (m_Player == null)
				{
					m_Player = m_Game.GetLocalPlayer();
				}
				M.LogF("DeployMenu", "m_Player: {0} {1}", m_Player.playerdisplayName, m_Player.commanderId);

				if (m_Game.GameModifiers.Variation != EVariation.Solo)
				{
					GameSparksService.Instance.SetGamePlayer(m_Player);
					M.LogF("DeployMenu", "gameplayer was set");
				}

				m_NameLabel.text = Utils.StandardizeFBDisplayName(m_Player.playerdisplayName);
				m_PlayerCommanderAvatar.sprite = ResourceManager.LoadCommanderTexture(string.Format("{0}_AVATAR", m_Player.commanderId), m_Player.commanderId, "ingame");

				// The player id is read only for the log line below.
				var uid = GameSparksService.Instance != null && GameSparksService.Instance.gsAuth != null ? GameSparksService.Instance.playerId : null;
				M.LogF("DeployMenu", "gsid: {0}", uid != null ? uid : "null");
				var opponentPlayer = m_Game.GetOpponentForPlayer(m_Player.playerId);
				m_OpponentCommanderAvatar.sprite = ResourceManager.LoadCommanderTexture(String.Format("{0}_AVATAR", opponentPlayer.commanderId), opponentPlayer.commanderId, "ingame");
				// A local multiplayer host skips building the grid, ships and labels; only the
				// game is handed to GameController.
				if (m_MenuArgs.ClientType != EClientType.LocalMultiplayerHost)
				{
					// bPractice is true for any non-Solo variation or a fake multiplayer match,
					// and then the opponent's display name is shown. For a plain Solo game with no
					// OpponentInfo it is false, so the translated commander name is shown.
					bool bIsFakeMPMatch = m_Game.OpponentInfo != null && m_Game.OpponentInfo.IsFakeMPMatch;
					bool bPractice = m_Game.GameModifiers.Variation != EVariation.Solo || bIsFakeMPMatch;
					var opponentCommander = Utils.GetTranslation("General/Commander/" + opponentPlayer.commanderId.ToUpper());
					m_OpponentNameLabel.text = bPractice ? Utils.StandardizeFBDisplayName(m_Game.OpponentInfo.DisplayName) : opponentCommander;

					// An AI opponent is shown as ready straight away.
					SetOppDeployReady(opponentPlayer.logicType == GamePlayer.ELogicType.AI);

					m_GridView.Construct(0, true, m_MenuArgs.Game.players[m_GamePlayerIndex], EClientType.Standalone, 0);

					// Captured only once, because classic layout then moves the container to x 0
					// and a later read would lose the value. If the container already sits at 0,
					// 368 is used.
					if (m_GridContainerXOffset == 0f)
					{
						m_GridContainerXOffset = m_GridContainer.transform.localPosition.x != 0
							? m_GridContainer.transform.localPosition.x
							: 368;
					}

					m_PlayerDeployViewContainer.gameObject.SetActive(!classicRearrange);
					m_GridContainer.transform.localPosition = new Vector3(classicRearrange ? 0 : m_GridContainerXOffset, m_GridContainer.transform.localPosition.y, m_GridContainer.transform.localPosition.z);
					m_GridHeader.GetChild(0).gameObject.SetActive(!classicRearrange);
					m_GridHeader.GetChild(1).gameObject.SetActive(classicRearrange);
					m_GridHeader.GetChild(2).gameObject.SetActive(false);

					m_LMWaitingContainer.gameObject.SetActive(false);
					// The ability cost panel is shown, and handed to the deploy view, only outside
					// Classic game mode.
					m_AbilitiesCostPanel.gameObject.SetActive(m_MenuArgs.SelectedGameMode != EGameMode.Classic);
					m_PlayerDeployView.Init(m_Game.players[m_GamePlayerIndex], m_MenuArgs.SelectedGameMode != EGameMode.Classic ? m_AbilitiesCostPanel : null, classicRearrange, m_Game.GameModifiers.DynamicAbilityCosts);

					m_Game.UIGameView.DeployGridView = m_GridView;
					m_Game.UIGameView.DeploySlotsView = m_PlayerDeployView;

					FleetDesc playerFleetDesc = DataStore.LoadFleetDesc(m_Player.fleetDescId);

					ShipDesc[] shipDescs = playerFleetDesc.ships;

					if (!classicRearrange)
					{
						shipDescs = playerFleetDesc.allShips;
					}

					for (int i = 0; i < shipDescs.Length; ++i)
					{
						UIPlayerShipView shipView = UIPlayerShipView.Create(m_GridView.m_ShipLayer);

						shipView.Init(m_GridView, m_PlayerDeployView[i].shipDesc, i);
						shipView.Detach();
						shipView.EnableRender(false);
						shipView.SetFloating(true);

						m_Ships.Add(shipView);
					}

					PerformAutoDeploy();

					// Life bar maximum equals the total compartments of the ships auto-deploy just
					// placed.
					m_Lifebar.Init(GetNumCompartmentsForDeployedShips(), true);

					m_GridView.m_ShipLayer.gameObject.AddComponent<CanvasGroup>();

					m_PlayerReadyDisabledComponents[1] = m_GridView.m_ShipLayer;

					_SetInstructionTexts();
				}
				GameController.Instance.SetGame(m_Game);
			}
		}

		private void _SetInstructionTexts()
		{
			string tutorialPrefix = "";
			Color transparent = Color.white;
			transparent.a = holdingShip ? 1 : 0.5f;
			m_RotateInstructionLabel.color = transparent;

			// Key switches to the place prompt while a ship is held. With an empty prefix the keys
			// are used as written.
			m_MoveInstructionLabel.text = Utils.GetTranslation(tutorialPrefix + (holdingShip ? "Text/Place" : "DeployFleet/Text/DragToMove"));
			m_RotateInstructionLabel.text = Utils.GetTranslation(tutorialPrefix + "DeployFleet/Text/TapToRotate");

			m_RotateIcon.color = m_RotateInstructionLabel.color = Color.white;
			// SetNativeSize below resizes each icon to its newly assigned sprite.
			m_MoveIcon.sprite = m_MoveSpriteMobile;
			m_RotateIcon.sprite = m_RotateSpriteMobile;
			m_MoveIcon.SetNativeSize();
			m_RotateIcon.SetNativeSize();
		}

		void HandleCellClicked(UICellView cell)
		{
			M.LogWarningF("UI.FleetDeploymentMenu", "Clicked cell {0}", cell.data.id.ToString());
		}

		/// <summary>
		/// Clicking a docked slot undocks it.
		/// </summary>
		void HandleSlotClicked(UIPlayerShipSlot slot)
		{
			M.LogWarningF("UI.FleetDeploymentMenu", "Clicked slot {0}", slot.shipDesc.id);

			if (slot.shipIsDocked)
			{
				slot.SetDocked(false);
			}
		}

		void _UpdateSlotsState(bool valid)
		{
			m_PlayerDeployView.UpdateSlotsState(valid);
		}

		/// <summary>
		/// Counts slots that are not docked, that is, ships currently on the grid, despite the
		/// local variable's name.
		/// </summary>
		int GetNumDeployedShips()
		{
			int numDocked = 0;
			for (int i = 0; i < m_Ships.Count; ++i)
			{
				if (!m_PlayerDeployView[i].shipIsDocked)
				{
					++numDocked;
				}
			}

			return numDocked;
		}

		/// <summary>
		/// Sums compartment counts of undocked ships. The life bar maximum is derived from this.
		/// </summary>
		int GetNumCompartmentsForDeployedShips()
		{
			int numCompartments = 0;
			for (int i = 0; i < m_Ships.Count; ++i)
			{
				if (!m_PlayerDeployView[i].shipIsDocked)
				{
					numCompartments += m_PlayerDeployView[i].shipDesc.compartments.Length;
				}
			}

			return numCompartments;
		}

		/// <summary>
		/// Ready is allowed only when placement is valid, exactly five ships are deployed, no ship
		/// is held and the player is not already ready. A local multiplayer client also needs the
		/// lobby synced. White multiplied by (1,1,1,0.3) keeps the RGB and drops alpha to 0.3 for
		/// the disabled look.
		/// </summary>
		void _UpdateReadyButtonState()
		{
			int numDeployedShips = GetNumDeployedShips();

			bool deployComplete = m_Valid && numDeployedShips == 5 && !holdingShip;

			Color validShip = deployComplete ? Color.white : Color.white * new Color(1,1,1,0.3f);
			m_ReadyButton.image.color = validShip;
			m_ReadyButton.GetComponentInChildren<TextMeshProUGUI>().color = validShip;

			//	Active and was not ready
			var canPressReady = !m_Ready & deployComplete;

			if (m_Game != null && m_Game.GameModifiers.Variation == EVariation.LocalMultiplayer)
			{
				if (m_Game.ClientType == EClientType.LocalMultiplayerClient)
				{
					canPressReady &= m_LMLobbySynced;
				}
			}
			m_ReadyButton.interactable = canPressReady;
		}

		/// <summary>
		/// Runs every frame from Update while not ready. Each deployed ship is checked against the
		/// grid and all other deployed ships. Each view is marked valid or invalid, and m_Valid
		/// ends false if any check fails. fleetIndex equals the view index i, so results map back
		/// into m_Ships.
		/// </summary>
		public void HighlightErrors()
		{
			var tempShips = new List<Ship>();

			for (int i = 0; i < m_Ships.Count; ++i)
			{
				if (!m_PlayerDeployView[i].shipIsDocked)
				{
					tempShips.Add(m_Ships[i].CreateTempShip(i));
				}
			}

			Ship[] tempShipsArray = tempShips.ToArray();
			m_Valid = true;
			for (int i = 0; i < tempShipsArray.Length; ++i)
			{
				int result = GridLogic.ShipPositionValid(m_Player.grid, tempShipsArray[i], tempShipsArray);
				m_Ships[tempShipsArray[i].fleetIndex].SetValid(result == (int)GridLogic.ErrorCode.NONE);
				if (result != (int)GridLogic.ErrorCode.NONE)
				{
					m_Valid = false;
				}
			}

			_UpdateReadyButtonState();

			if (!classicRearrange)
			{
				_UpdateSlotsState(m_Valid);
				int numDeployedShips = GetNumDeployedShips();
				_UpdateDeployedShipsLabel(numDeployedShips);

				m_Lifebar.SetMaxLife(GetNumCompartmentsForDeployedShips());
			}
		}

		/// <summary>
		/// Five ships give "5/5" entirely in green. Otherwise only the count is red, for example 3
		/// renders a red "3" followed by "/5".
		/// </summary>
		void _UpdateDeployedShipsLabel(int numDeployedShips)
		{
			if (numDeployedShips == 5)
			{
				m_DeployedShipsLabel.text = string.Format("<color=#{0}>{1}/{2}</color>", ColorUtility.ToHtmlStringRGB(Color.green), numDeployedShips.ToString(), "5");
			}
			else
			{
				m_DeployedShipsLabel.text = string.Format("<color=#{0}>{1}</color>/{2}", ColorUtility.ToHtmlStringRGB(Color.red), numDeployedShips.ToString(), "5");
			}
		}

		/// <summary>
		/// Destroys all ship views and clears the slots, so the screen must be rebuilt through
		/// Setup before it can be used again.
		/// </summary>
		public void Exit()
		{
			_ClearSelection();
			CleanUp();
			m_Ready = false;
		}

		#region Deployment

		/// <summary>
		/// First resets every view to floating, hidden and docked. It then picks five distinct
		/// ships: a random start in [0, Count - i) walks forward to the first still-floating view.
		/// After i picks, more than i indices lie at or after the start, so one is always free. For
		/// example, with 7 views and i = 2 the start is 0 to 4. Placed picks are marked
		/// non-floating, so they are skipped later. This assumes m_Ships holds at least five views.
		/// </summary>
		public void PerformAutoDeploy()
		{
			for (int i = 0; i < m_Ships.Count; i++)
			{
				m_Ships[i].SetFloating(true);
				m_Ships[i].EnableRender(false);
				m_PlayerDeployView[i].SetDocked(true);
			}

			Ship[] ships = new Ship[5];
			for (int i = 0; i < 5; i++)
			{
				var index = GameController.s_Random.Next(m_Ships.Count - i);
				for (; m_Ships[index].isFloating == false; index++)
				{
				}
				m_Ships[index].SetFloating(false);
				ships[i] = m_Ships[index].CreateTempShip(index);
			}

			GridLogic.RandomPlaceShips(m_Player.grid, ships, false);

			for (int i = 0; i < ships.Length; i++)
			{
				int index = ships[i].fleetIndex;
				UIPlayerShipView ship = m_Ships[index];
				ship.SetLocation(ships[i].location);
				ship.SetRotation(ships[i].rotation);
				ship.EnableRender(true);
				m_PlayerDeployView[index].SetDocked(false);
			}

			m_Valid = true;
		}

		/// <summary>
		/// Places all deployed ships at random locations on the grid
		/// </summary>
		public void PerformAutoRearrange()
		{
			m_NumRearranges += 1;
			var tempShips = new List<Ship>();

			for (int i = 0; i < m_Ships.Count; ++i)
			{
				if (!m_PlayerDeployView[i].shipIsDocked)
				{
					tempShips.Add(m_Ships[i].CreateTempShip(i));
				}
			}

			Ship[] tempShipsArray = tempShips.ToArray();

			GridLogic.RandomPlaceShips(m_Player.grid, tempShipsArray, false);

			for (int i = 0; i < tempShipsArray.Length; i++)
			{
				int index = tempShipsArray[i].fleetIndex;
				UIPlayerShipView ship = m_Ships[index];
				ship.SetLocation(tempShipsArray[i].location);
				ship.SetRotation(tempShipsArray[i].rotation);
				ship.EnableRender(true);
				m_PlayerDeployView[index].SetDocked(false);
			}
		}

		/// <summary>
		/// Finds a random free spot for one ship, using the ships on the grid as obstacles, and
		/// moves the view there without changing its docked state.
		/// </summary>
		public void RandomPlaceShip(UIPlayerShipView shipView)
		{
			var tempShips = new List<Ship>();

			for (int i = 0; i < m_Ships.Count; ++i)
			{
				if (!m_PlayerDeployView[i].shipIsDocked)
				{
					tempShips.Add(m_Ships[i].CreateTempShip(i));
				}
			}

			Ship tempShip = shipView.CreateTempShip(shipView.index);
			GridLogic.FindRandomLocationForShips(m_Player.grid, tempShips.ToArray(), new Ship[1] { tempShip });

			shipView.SetLocation(tempShip.location);
			shipView.SetRotation(tempShip.rotation);
		}

		#endregion

		/// <summary>
		/// Destroys the ship views and empties both the list and the slots so that indices stay
		/// aligned.
		/// </summary>
		void CleanUp()
		{
			for (int i = 0; i < m_Ships.Count; ++i)
			{
				Destroy(m_Ships[i].gameObject);
			}
			m_Ships.Clear();

			m_PlayerDeployView.ClearSlots();
		}

		public override void OnBackPressed()
		{
			OnPauseClicked();
		}

		public void OnPauseClicked()
		{
			// Local multiplayer uses the companion app pause menu instead of the standard one.
			if (m_MenuArgs.SelectedVariation == EVariation.LocalMultiplayer)
			{
				CompanionAppPauseMenu.Show(m_MenuArgs);
			}
			else
			{
				PauseMenu.Show();
			}
		}

		public void OnReadyClicked()
		{
			if (m_Ready)
			{
				_RemoveReady();
			}
			else
			{
				_SetReady();
			}
		}

		#region Ready

		/// <summary>
		/// Ready stays pressable as a Cancel button only if the opponent is not already ready. The
		/// fleet is committed before the analytics event and before either opening gameplay (Solo)
		/// or reporting readiness to the service.
		/// </summary>
		private void _SetReady()
		{
			m_Ready = true;
			m_PlayerReadyCheck.gameObject.SetActive(true);
			var txt = Utils.GetTranslation("General/Button/Cancel");
			m_ReadyButton.GetComponentInChildren<TextMeshProUGUI>().text = txt;
			m_ReadyButton.interactable = !m_OpponentReadyCheck.gameObject.activeInHierarchy;
			m_RearrangeButton.interactable = !m_Ready;
			if (m_Game.ClientType == EClientType.LocalMultiplayerClient)
			{
				m_LMWaitingContainer.gameObject.SetActive(true);
			}

			foreach (var component in m_PlayerReadyDisabledComponents)
			{
				var canvasGroup = component.GetComponent<CanvasGroup>();
				if (canvasGroup != null)
				{
					canvasGroup.alpha = m_Ready ? 0.5f : 1.0f;
				}
				else
				{
					component.gameObject.SetActive(!m_Ready);
				}
			}

			_SetPlayerFleet();
			AnalyticsSystem.Instance.LogEvent(new AnalyticsEvent("FleetDeployed")
			.AddParameter("Move", m_NumMoves)
			.AddParameter("Rearrange", m_NumRearranges)
			.AddParameter("Rotate", m_NumRotations));
			// In Solo, _GotoGameplay calls Exit, which destroys the views; the fleet has already
			// been copied into m_Player by then.
			switch (m_MenuArgs.SelectedVariation)
			{
				case EVariation.Solo:
				{
					_GotoGameplay();
					break;
				}
				default:
				{
					GameSparksService.Instance.gsChallengesHandler.SetDeployReady(m_Player, _OnReadyClickedCallback, _OnChallengeStarted);
					break;
				}
			}
		}

		/// <summary>
		/// Undoes _SetReady's UI changes. Solo detaches the committed ships from the grid locally;
		/// other variations cancel readiness with the service using the same callback.
		/// </summary>
		private void _RemoveReady()
		{
			m_Ready = false;
			m_PlayerReadyCheck.gameObject.SetActive(false);
			m_ReadyButton.interactable = true;
			m_RearrangeButton.interactable = true;

			var txt = Utils.GetTranslation("HeadtoHead/Text/Ready");
			m_ReadyButton.GetComponentInChildren<TextMeshProUGUI>().text = txt;
			if (m_Game.ClientType == EClientType.LocalMultiplayerClient)
			{
				m_LMWaitingContainer.gameObject.SetActive(false);
			}

			foreach (var component in m_PlayerReadyDisabledComponents)
			{
				var canvasGroup = component.GetComponent<CanvasGroup>();
				if (canvasGroup != null)
				{
					canvasGroup.alpha = m_Ready ? 0.5f : 1.0f;
				}
				else
				{
					component.gameObject.SetActive(!m_Ready);
				}
			}

			switch (m_MenuArgs.SelectedVariation)
			{
				case EVariation.Solo:
				{
					_ClearPlayerFleet();
					break;
				}
				default:
				{
					GameSparksService.Instance.gsChallengesHandler.CancelDeployReady(_OnReadyClickedCallback);
					break;
				}
			}
		}

		private void _GotoGameplay()
		{
			Exit();
			GameplayMenu.Show(m_MenuArgs);
		}

		/// <summary>
		/// Deals with opponent being ready or not. Also with custom matches that were cancelled - Object moved to failed state.
		/// </summary>
		/// <param name="arg1"></param>
		/// <param name="gameData"></param>
		void _OnReadyClickedCallback(int arg1, GSData gameData)
		{
			M.Log("FleetDeploymentMenu", "_OnReadyClickedCallback\n" + (gameData != null ? gameData.JSON : "null"));
			if (gameData != null)
			{
				// A missing "ready" value is treated as ready. When not ready, the local fleet is
				// cleared only if "result" is 0.
				bool readyState = gameData.GetBoolean("ready").HasValue ? gameData.GetBoolean("ready").Value : true;
				if (readyState)
				{
					m_MenuArgs.Game.UpdateGamePlayers(gameData, m_MenuArgs.PlayersInfo);
				}
				else
				{
					var firstPlacerResult = gameData.GetInt("result").Value;
					if (firstPlacerResult == 0)
					{
						M.Log("FleetDeploy", "before clear, result is: " + arg1);
						_ClearPlayerFleet();
					}
				}
			}
		}

		/// <summary>
		/// Disables ready and runs a 3-step countdown at 1.5x speed before gameplay. The handle is
		/// stored so Hide can stop it.
		/// </summary>
		private void _OnChallengeStarted(int arg1, GSData gameData)
		{
			if (gameData != null)
			{
				m_MenuArgs.Game.UpdateGamePlayers(gameData, m_MenuArgs.PlayersInfo);
			}
			m_ReadyButton.interactable = false;
			if (m_Game.ClientType == EClientType.LocalMultiplayerClient)
			{
				m_LMWaitingContainer.gameObject.SetActive(false);
			}
			AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundCountdown3, true);
			m_CountdownRoutine = CoroutineExecutor.Instance.StartCoroutine(CountDown(3, () => { _GotoGameplay(); }, 1.5f));
		}

		/// <summary>
		/// Lets other code start the countdown directly, passing 0 as the return code.
		/// </summary>
		public void StartChallenge(GSData gameData)
		{
			_OnChallengeStarted(0, gameData);
		}
		#endregion

		/// <summary>
		/// Fleet indices are compacted rather than taken from view indices: if views 0, 2 and 3 are
		/// on the grid, they become fleet ships 0, 1 and 2. Abilities load after the fleet is
		/// assigned. Each ship is resolved before being attached, and a failed attach is logged
		/// without stopping the loop.
		/// </summary>
		private void _SetPlayerFleet()
		{
			var ships = new List<Ship>();
			for (int i = 0; i < m_Ships.Count; ++i)
			{
				if (!m_PlayerDeployView[i].shipIsDocked)
				{
					ships.Add(m_Ships[i].CreateTempShip(ships.Count));
				}
			}

			Ship[] tempShipsArray = ships.ToArray();

			m_Player.fleet = tempShipsArray;
			m_Player.LoadAbilities();

			for (int i = 0; i < tempShipsArray.Length; ++i)
			{
				m_Player.fleet[i].Resolve(m_Player);
				if (GridLogic.AttachShip(m_Player.grid, m_Player.fleet[i]) != (int)GridLogic.ErrorCode.NONE)
				{
					M.LogError("HDeployFleetState", "unable to attach ship");
				}
			}

			m_Player.Logic.Init(m_Game, m_Player);
			m_Player.FleetDirty = true;
		}

		/// <summary>
		/// Detaches every committed ship and leaves an empty fleet, so the next _SetReady starts
		/// from a clean grid.
		/// </summary>
		private void _ClearPlayerFleet()
		{
			M.Log("FleetDeploy", "_ClearPlayerFleet");
			foreach (Ship ship in m_Player.fleet)
			{
				GridLogic.DetachShip(m_Player.grid, ship);
			}
			m_Player.fleet = new Ship[0];
		}

		/// <summary>
		/// On a local multiplayer host, the banner is chosen by matching pid against the first
		/// player's Id, otherwise the second player's index is used; a client does nothing here. In
		/// other variations, once both check marks show, the ready button is locked so the player
		/// can no longer cancel.
		/// </summary>
		public void SetOppDeployReady(bool oppReady, string pid = null)
		{
			if (m_Game.GameModifiers.Variation == EVariation.LocalMultiplayer)
			{
				if (m_MenuArgs.ClientType == EClientType.LocalMultiplayerHost)
				{
					int desiredPlayerIndex = m_MenuArgs.PlayersInfo[0].Id == pid ? m_MenuArgs.PlayersInfo[0].PlayerIndex : m_MenuArgs.PlayersInfo[1].PlayerIndex;

					m_LMPlayerBanners[desiredPlayerIndex].SetReadyState(oppReady);
				}
			}
			else
			{
				m_OpponentReadyCheck.gameObject.SetActive(oppReady);
				m_OpponentStateLabel.text = Utils.GetTranslation(String.Format("HeadtoHead/Text/{0}", oppReady ? "Ready" : "Waiting"));

				if (m_OpponentReadyCheck.gameObject.activeInHierarchy && m_PlayerReadyCheck.gameObject.activeInHierarchy)
				{
					m_ReadyButton.interactable = false;
				}
			}
		}

		/// <summary>
		/// The counter starts at timer + 0.45 and falls by deltaTime × rate per frame until it
		/// reaches 0.55. With timer 3 and rate 1.5, it covers 2.9 units in about 1.93 seconds. N0
		/// rounding then shows 3, 2 and 1 but never 4 or 0.
		/// </summary>
		IEnumerator CountDown(float timer, Action cb, float rate = 1.0f)
		{
			m_CountdownLabel.gameObject.SetActive(true);
			float offset = 0.45f;
			float counter = timer + offset;
			for (; ; )
			{
				counter -= Time.deltaTime * rate;
				if (counter <= 1 - offset)
				{
					if (cb != null)
					{
						cb();
					}

					yield break;
				}

				m_CountdownLabel.text = counter.ToString("N0");
				yield return new WaitForEndOfFrame();
			}
		}

		/// <summary>
		/// Resets the slot, ship, grab offsets and drag flag together so the next press starts
		/// fresh.
		/// </summary>
		void _ClearSelection()
		{
			m_SelectedSlot = null;
			m_SelectedShip = null;
			m_SelectedShipCompartmentOffset = new Coord();
			m_SelectedShipDisPosition = new Vector3();
			m_Dragging = false;
		}
		
		/// <summary>
		/// Input and validation run only while not ready. Once ready, the grid is frozen until
		/// _RemoveReady.
		/// </summary>
		protected override void Update()
		{
			base.Update();
			if (!m_Ready)
			{
				if (m_CurrentLobby != null)
				{
					m_LMLobbySynced = m_CurrentLobby.LMSyncState == EMatchmakingSyncLM.Deploy;
				}

				GameController gameController = GameController.Instance;
				HighlightErrors();

				// We only want to listen for movement, cell clicks etc if the pointer down was made on the actual game area
				if (Input.GetMouseButtonDown(0))
				{
					// Evaluated only on press and kept for the whole drag and release, so a drag
					// that started on UI never moves ships.
					m_IsPointerActive = !gameController.IsPointerOverGameObject();
				}

				if (!m_IsPointerActive)
				{
					return;
				}

				if (Input.GetMouseButtonDown(0))
				{
					Vector2 mousePos = Input.mousePosition;
					m_MouseStartPosition = mousePos;

					M.LogF("UI.FleetDeploymentMenu", "PointerDown");
					// A press only counts if it lands on a grid cell. Both a slot and a ship
					// compartment under the pointer may be selected at once.
					if (m_GridView.GetCellByPosition(mousePos) != null) // Only checking for validity of click on the game area
					{
						UIPlayerShipSlot slot = m_PlayerDeployView.GetSlotAtPosition(mousePos);
						if (slot != null && slot.IsInteractable)
						{
							m_SelectedSlot = slot;
						}
						
						UIPlayerShipCompartmentView shipCompView = m_GridView.GetShipCompartmentByPosition(mousePos);
						
						if (shipCompView != null)
						{
							AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundPickingShip, true);

							UIPlayerShipView ship = shipCompView.shipView;
							M.LogF("UI.FleetDeploymentMenu", "ShipSelected: {0}", ship.shipDesc.id);

							m_SelectedShip = ship;
							// Stores the grabbed compartment's ship-local id so the drag and
							// rotate maths can keep that compartment anchored.
							m_SelectedShipCompartmentOffset = m_SelectedShip.shipDesc[shipCompView.compartmentIndex].id;

							Vector3 localMousePos = m_GridView.transform.InverseTransformPoint(mousePos);
							m_SelectedShipDisPosition = m_SelectedShip.transform.localPosition - localMousePos;
						}
					}
				}
				if (Input.GetMouseButton(0))
				{		
					Vector2 mousePos = Input.mousePosition;

					if (m_SelectedShip != null || m_SelectedSlot != null)
					{
						Vector3 clampedPosition = mousePos;
						clampedPosition.z = 0;

						// 100 is the squared distance, which means a 10-pixel threshold.
						if ((m_MouseStartPosition - clampedPosition).sqrMagnitude > 100)
						{
							m_Dragging = true;
						}

						if (m_Dragging)
						{
							// A drag that starts on a slot turns into dragging that slot's ship.
							// _ClearSelection zeroes the compartment offset, so the ship origin
							// follows the pointer. It also clears m_Dragging, which the threshold
							// check sets again on the next frame.
							if (m_SelectedSlot)
							{
								int selectedShipIndex = m_SelectedSlot.index;

								_ClearSelection();

								m_SelectedShip = m_Ships[selectedShipIndex];
								m_SelectedShip.EnableRender(true);
								m_PlayerDeployView[m_SelectedShip.index].SetDocked(false);
							}

							if (m_SelectedShip)
							{
								ICellView cell = m_GridView.GetCellByPosition(clampedPosition);
								if (cell != null)
								{
									M.LogF("UI.FleetDeploymentMenu", "Hovering cell[{0}]", cell.data.id);
									// Chosen so that location + rotation × offset equals the
									// hovered cell, which is the same anchor formula the rotate
									// step uses.
									Coord location = cell.data.id - m_SelectedShip.rotation * m_SelectedShipCompartmentOffset;
									m_SelectedShip.SetLocation(location);
									m_SelectedShip.SetFloating(false);
									m_SelectedShip.EnableRender(true);
									// Enlarged while hovering; the scale is reset to 1 when the
									// ship is dropped on the grid.
									m_SelectedShip.SetScale(1.15f);
									m_PlayerDeployView[m_SelectedShip.index].SetDocked(false);
								}
								else 
								{
									// Off the grid, non-classic layout lets the ship float under
									// the pointer and docks its slot. Classic layout keeps it
									// snapped to its current location.
									if (!classicRearrange) 
									{
										Vector3 localPosition = m_GridView.transform.InverseTransformPoint(clampedPosition);
										m_SelectedShip.SetFloating(true);
										m_SelectedShip.transform.localPosition = localPosition + m_SelectedShipDisPosition;
										m_PlayerDeployView[m_SelectedShip.index].SetDocked(true);
									}
									else
									{
										m_SelectedShip.SetLocation(m_SelectedShip.location);
									}
								}
							}
						}
					}
				}
				if (Input.GetMouseButtonUp(0))
				{
					M.LogF("UI.FleetDeploymentMenu", "PointerUp");

					if (m_SelectedShip != null && !m_Dragging)
					{
						// A tap without dragging rotates one step, for example 3 wraps to 0. The
						// location is then shifted by oldAnchor - newAnchor so the grabbed
						// compartment stays on the same cell.
						int newRotation = (int)m_SelectedShip.rotation;
						newRotation = (newRotation + 1) % 4;

						Coord oldAnchor = m_SelectedShip.location + m_SelectedShip.rotation * m_SelectedShipCompartmentOffset;
						m_SelectedShip.SetRotation((Coord.Rotation)newRotation);

						Coord newAnchor = m_SelectedShip.location + (Coord.Rotation)newRotation * m_SelectedShipCompartmentOffset;

						m_SelectedShip.SetLocation(m_SelectedShip.location + (oldAnchor - newAnchor));

						AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundRotatingShip, true);
						m_NumRotations += 1;
					}
					else if (m_SelectedShip != null)
					{
						// A ship released while floating is hidden and docked. A ship released on
						// the grid is shrunk back, splashed and counted as a move.
						if (m_SelectedShip.isFloating)
						{
							m_SelectedShip.EnableRender(false);
							m_PlayerDeployView.slots[m_SelectedShip.index].SetDocked(true);
						}
						else
						{
							m_SelectedShip.SetScale(1);
							m_SelectedShip.TriggerDeploySplash();
							AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundPlacingShip, true);
							m_NumMoves += 1;
						}
					}
					else if (m_SelectedSlot != null)
					{
						M.LogF("UI.FleetDeploymentMenu", "Slot Clicked");
						int shipIndex = m_SelectedSlot.index;
						if (m_Ships[shipIndex].isVisible)
						{
							m_Ships[shipIndex].EnableRender(false);

							m_SelectedSlot.SetDocked(true);
						}
						else 
						{
							if (m_Ships[shipIndex].isFloating) 
							{
								RandomPlaceShip(m_Ships[shipIndex]);
								m_Ships[shipIndex].SetFloating(false);
							}

							m_Ships[shipIndex].EnableRender(true);
							m_SelectedSlot.SetDocked(false);
						}
					}

					// Selection is cleared on every release, whatever branch ran above.
					_ClearSelection();
				}
			}
		}
	}
}
