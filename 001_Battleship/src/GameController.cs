/*
 * Holds the single active Game, updates it every frame and routes the match lifecycle calls that
 * set, advance and clear that reference: EnterGame, AllPlayersReady, EnterDeploy, EndGame and
 * DisconnectFromGame. On Start it scales the background canvas to the screen, registers the action
 * classes with ActionFactory and hooks bug reports so they dump the current game as JSON. The
 * backend availability callbacks decide whether a lost connection shows the in-game popup or
 * cancels matchmaking. It also swaps background sprites and animation prefabs per menu or arena,
 * remembering the last arena id so EnterGame can load that arena's bundles. It also wraps mouse
 * and key input in click helpers.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using FENLEREN;
using FENLEREN.Debugging;
using Newtonsoft.Json;
using Battleship.Data;
using Battleship.UI.MenuSystem;
using Battleship.GameSparks;
using System;
using Battleship.GameLogic.Player.States;
using Battleship.Data.Action;
using Battleship.GameLogic;
using UnityEngine.UI;
using Facebook.Unity;
using UnityEngine.Events;

namespace Battleship
{
    public class GameController : Singleton<GameController>
    {

        [SerializeField]
        public EventSystem EventSystem;

		public UnityEngine.Camera MainCamera;

        [SerializeField]
        public Image m_BackgroundTexture;

        [SerializeField]
        public Transform m_BackgroundAnimationsContainer;

        [NonSerialized]
		private Game m_Game;

		private Coroutine m_DCRoutine;

		public static System.Random s_Random = new System.Random();
		private Battleship.GameLogic.Player.States.HDeployFleetState m_DeployFleetState;

		/// <summary>
		/// Id of the local player, set by EnterGame. EndGame uses it as the forfeiting player and
		/// AllPlayersReady compares the current turn against it.
		/// </summary>
		private string m_LocalPlayer = "";
		/// <summary>
		/// Last arena id passed to _SetBackgroundTexture other than MainMenu or Settings. EnterGame
		/// loads that arena's bundles only when it is non-empty.
		/// </summary>
		private string m_ArenaId = "";

		public string GetLocalPlayer()
		{
			return m_LocalPlayer;
		}

		private void Start()
		{
            SetupBackgroundCanvas();
			RegisterDataActions();
            FENLEREN.Debugging.DebugSystem.OnPreSendBugReport += _OnPreSendBugReport;
        }

        public void SetupBackgroundCanvas()
        {
            // The float cast avoids integer division. Narrower screens match height (1) and wider
            // ones match width (0). For example, a 4:3 screen (1.33) against a 1920x1080 reference
            // (1.78) gives 1.33 < 1.78, so the scaler matches height.
            float aspect = (float)Screen.width / Screen.height;
            CanvasScaler scaler = m_BackgroundTexture.GetComponentInParent<CanvasScaler>();
            float refAspect = scaler.referenceResolution.x / scaler.referenceResolution.y;

            if(aspect < refAspect)
            {
                scaler.matchWidthOrHeight = 1;
            }
            else
            {
                scaler.matchWidthOrHeight = 0;
            }
        }

        private void _OnPreSendBugReport()
        {
            if(m_Game != null)
            {
                // TypeNameHandling.Auto writes a $type entry wherever a value's runtime type
                // differs from its declared type, so derived objects inside the game stay
                // distinguishable in the dump.
                string result = JsonConvert.SerializeObject(m_Game, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.Auto
                });

                FENLEREN.Debugging.Utils.AppendToFile(DebugSystem.SessionId, "game.json", result, EDebugFileTypes.GameData);
            }
        }

        public bool IsPointerOverGameObject()
        {
            // On touch input the first touch's fingerId is tested, because the parameterless
            // overload checks the default mouse pointer.
            if (Input.touchCount > 0)
                return EventSystem.current.IsPointerOverGameObject(Input.GetTouch (0).fingerId);
            return EventSystem.current.IsPointerOverGameObject();
        }
		
		private void RegisterDataActions()
		{
			// Only the types listed here are registered with ActionFactory, and this runs once
			// from Start.
			ActionFactory.RegisterType(typeof(ActionSingleShot));
			ActionFactory.RegisterType(typeof(ActionMoveShip));
			ActionFactory.RegisterType(typeof(ActionSonar));
			ActionFactory.RegisterType(typeof(ActionBomb));
			ActionFactory.RegisterType(typeof(ActionMine));
			ActionFactory.RegisterType(typeof(ActionTriggerMine));
			ActionFactory.RegisterType(typeof(ActionAirStrike));
			ActionFactory.RegisterType(typeof(ActionTorpedo));
			ActionFactory.RegisterType(typeof(ActionSalvo));
			ActionFactory.RegisterType(typeof(ActionProjectiles));
			ActionFactory.RegisterType(typeof(ActionSurgicalStrike));
			ActionFactory.RegisterType(typeof(ActionRadar));
			ActionFactory.RegisterType(typeof(ActionShield));
			ActionFactory.RegisterType(typeof(ActionCorvus));
			ActionFactory.RegisterType(typeof(ActionJammer));
			ActionFactory.RegisterType(typeof(ActionGuidedProjectiles));
			ActionFactory.RegisterType(typeof(ActionNearMissDetector));
			ActionFactory.RegisterType(typeof(ActionDecoy));
			ActionFactory.RegisterType(typeof(ActionEndTurn));
			ActionFactory.RegisterType(typeof(ActionDestroyShip));
			ActionFactory.RegisterType(typeof(ActionForfeitGame));
			ActionFactory.RegisterType(typeof(ActionEndGame));
			ActionFactory.RegisterType(typeof(ActionSpendEnergy));
			ActionFactory.RegisterType(typeof(ActionGiveEnergy));
			ActionFactory.RegisterType(typeof(ActionBombardment));
			ActionFactory.RegisterType(typeof(ActionArchers));
		}

		private void Update()
		{
			// The feedback queue ticks every frame even with no game, while the game itself ticks
			// only while one is set.
			FeedbackController.Instance.Update();

			if (m_Game != null)
			{
				m_Game.Update();
			}
		}

		private void _ToggleTimer(bool v)
		{
			if (v == false)
			{
				FENLEREN.Debugging.M.Log("GameController", "StopDCTimer");
			}
		}

		public void GSAvailable()
		{
			FENLEREN.Debugging.M.Log("GameController", "GSAvailable");
			_ToggleTimer(false);
		}

		public void GSUnavailable()
		{
			FENLEREN.Debugging.M.Log("GameController", "GSUnavailable");
			_ToggleTimer(true);
			// Matchmaking state is read before branching. A non-solo game shows the disconnect
			// popup. Otherwise, if matchmaking is running, its popup is closed, matchmaking is
			// cancelled and the lost-connection popup is shown. A solo game with no matchmaking
			// gets no reaction.
			bool matchmaking = GameSparksService.Instance.gsChallengesHandler.IsMatchmaking();
			if (m_Game != null && m_Game.GameModifiers.Variation != EVariation.Solo)
			{
				GameplayMenu.ShowDCPopup();
			}
			else if (matchmaking)
			{
				if (Menu<MatchmakingPopup>.Instance != null)
				{
					Menu<MatchmakingPopup>.Instance.Success();
				}
				GameSparksService.Instance.gsChallengesHandler.CancelMatchmaking();
				ConnectionManager.Instance.LostConnectionPopup();
			}
		}

		public void DisconnectFromGame()
		{
			FENLEREN.Debugging.M.Log("GameController", "_DisconnectFromGame");
			// The game is disconnected before it is destroyed, then the reference is dropped.
			m_Game.Disconnect();
			m_Game.Destroy();
			m_Game = null;
		}

		[DebugFunction("Cheat for giving energy to human player")]
		public static void GiveEnergyCheat(int amount)
		{
			// Goes through ActionUtils.GiveEnergy with reason Cheat rather than editing Energy
			// directly, and only logs when no game is active.
			if(Singleton<GameController>.Instance.GetGame() != null)
			{
				Game game = Singleton<GameController>.Instance.GetGame();
				FENLEREN.Debugging.M.Log("GameController", "Giving 1 energy to human player (cheat)");
				ActionUtils.GiveEnergy(game, game.GetHumanPlayer().playerId, amount, ActionGiveEnergy.EReason.Cheat, true);
			}
			else
			{
				FENLEREN.Debugging.M.Log("GameController", "Give Energy failed: no game found");
			}
		}

		public void EndGame()
		{
            FENLEREN.Debugging.M.Log("GameController", "EndGame");
			// Two exits follow. An unfinished game is forfeited by the local player, logged as a
			// Forfeit event, destroyed, and the menus are reset. A finished game is destroyed and
			// then shows results, or resets to the main menu for replays.
			if (m_Game == null)
			{
				return;
			}
			// The rating check runs only when the local player won.
			if (m_Game.winnerId == m_Game.GetLocalPlayer().playerId)
			{
				Singleton<Rate.RateController>.Instance.CheckGamesWon();
			}
			// Pending backend messages and action callbacks are cleared for non-solo games before
			// the game is torn down.
			if (m_Game.GameModifiers.Variation != EVariation.Solo)
			{
				GameSparksService.Instance.ClearMessages();
				GameSparksService.Instance.gsChallengesHandler.ClearActionRequestCallbacks();
			}
			if (!m_Game.m_Ended)
			{
				ActionForfeitGame action = new ActionForfeitGame(m_LocalPlayer);
				m_Game.ExecuteAction(action, true);
				
				var analyticsEvent = new FENLEREN.Analytics.AnalyticsEvent("Forfeit");

				FENLEREN.Analytics.AnalyticsSystem.Instance.LogEvent(analyticsEvent);

				m_Game.Destroy();
				m_Game = null;
				MenuManager.Instance.ResetToMainMenu();
			}
			else
			{
				m_Game.Destroy();
				// The results arguments are built from m_Game after Destroy, so the reference is
				// cleared only at the very end.
				if (!m_Game.GameModifiers.IsReplay)
				{
					if (m_Game.ClientType == EClientType.LocalMultiplayerClient)
					{
						CompanionAppResultsMenu.Show(new ResultsArgs(m_Game));
					}
					else
					{
						ResultsMenu.Show(new ResultsArgs(m_Game));
					}
				}
				else
				{
					MenuManager.Instance.ResetToMainMenu();
				}
				m_Game = null;
			}
		}


		public Game GetGame()
		{
			return m_Game;
		}

		public void EnterDeploy(Game game)
		{
            FENLEREN.Debugging.M.Log("GameController", "EnterDeploy args");
            // Works on the stored m_Game. Deploy starts only before any turn is recorded and only
            // when both deploy views exist. The created state is kept in m_DeployFleetState.
            if (m_Game == null)
			{
				FENLEREN.Debugging.M.Log("GameController", "EnterDeploy null game!");
				return;
			}
			if (m_Game.history.GetNumTurns() == 0)
			{
				if (m_Game.UIGameView.DeployGridView != null && m_Game.UIGameView.DeploySlotsView != null)
				{
					FENLEREN.Debugging.M.Log("GameController", "enter place ship state");

                    m_Game.GetLocalPlayer().state = GamePlayer.EState.DeployFleet;
					m_DeployFleetState = new Battleship.GameLogic.Player.States.HDeployFleetState(m_Game, m_Game.GetLocalPlayer());
					m_DeployFleetState.Enter();
				}
                else
                {
					FENLEREN.Debugging.M.LogWarning("GameController", "Failed to enter deploy state, views are null");
                }
			}
		}

		public void EnterGame(Game game)
		{
            GameModifiers mods = game.GameModifiers;
            // Fake multiplayer matches are reported as Matchmaking, and Difficulty is the AI level
            // for solo games or -1 otherwise.
            string varStr = mods.Variation.ToString();

            if(game.OpponentInfo != null && game.OpponentInfo.IsFakeMPMatch)
            {
                varStr = EVariation.Matchmaking.ToString();
            }

			FENLEREN.Analytics.AnalyticsSystem.Instance.LogEvent(
				new FENLEREN.Analytics.AnalyticsEvent("GameStart").
				AddParameter("Variation", varStr).
				AddParameter("Mode", mods.GameMode.ToString()).
				AddParameter("Arena", game.GetLocalPlayer().ArenaDescId).
				AddParameter("Commander", game.GetLocalPlayer().commanderId).
                AddParameter("Difficulty", game.GameModifiers.Variation == EVariation.Solo ? game.GameModifiers.AIDiff : -1)
			);

            FENLEREN.Debugging.M.Log("GameController", "EnterGame args");
			m_Game = game;
			m_LocalPlayer = m_Game.GetLocalPlayer().playerId;
			FENLEREN.Debugging.M.Log("GameController", "local player " + m_LocalPlayer);
			// The player at firstPlayerIdx takes the turn and receives the per-turn energy reward
			// before any turn logic runs.
			int num = m_Game.GameModifiers.firstPlayerIdx;
			m_Game.currentPlayerTurn = m_Game.players[num].playerId;
			m_Game.GetCurrentPlayer().Energy += ActionEndTurn.TurnEnergyReward;
			// If the opponent starts, the human player's interface is hidden.
			if (m_Game.currentPlayerTurn != m_LocalPlayer)
			{
				GamePlayer humanPlayer = m_Game.GetHumanPlayer();
				if (humanPlayer != null)
				{
					(humanPlayer.Logic as GameLogic.Player.HumanPlayerLogic).GetUIPlayerInterface().Show(false);
				}
			}
			// Replays skip the coin toss feedback and the turn start. The feedback is queued
			// before StartTurn and DoCoinToss run.
			if (!m_Game.GameModifiers.IsReplay)
			{
				FeedbackController.Instance.Append(new FeedbackCoinToss(m_Game));
				m_Game.GetCurrentPlayer().Logic.StartTurn();
				m_Game.DoCoinToss();
			}

			// Uses the arena remembered from an earlier SetArenaBackground. For example, id
			// Pacific loads animations_bgpacificanimations and arenas_pacific under the ingame
			// tag, and then frontend bundles are unloaded.
			if (!string.IsNullOrEmpty(m_ArenaId))
			{
				string animBundleName = string.Format("Bg{0}Animations", m_ArenaId);
				FENLEREN.AssetBundles.AssetBundleManager.Instance.LoadBundle("animations_" + animBundleName.ToLower(), "ingame");
				FENLEREN.AssetBundles.AssetBundleManager.Instance.LoadBundle("arenas_" + m_ArenaId.ToLower(), "ingame");
			}

			FENLEREN.AssetBundles.AssetBundleManager.Instance.UnloadBundlesWithTag("frontend");

			m_Game.UpdateViews(true);
		}

		public void SetGame(Game game)
		{
			m_Game = game;
		}

		public void AllPlayersReady(global::GameSparks.Api.Messages.GSMessage message = null)
		{
            FENLEREN.Debugging.M.Log("GameController", "AllPlayersReady");

			// With no message, index 1 starts. With a message, the two received players are stored
			// so the one matching the backend playerId goes to slot player1. num is 0 when the
			// received player1 is local and 1 otherwise.
			int num = 1;
			if (message != null)
			{
				global::GameSparks.Core.GSData data = message.BaseData.GetGSData("data").GetGSData("json");
                GamePlayer gamePlayer = JsonUtility.FromJson<GamePlayer>(data.GetString("player1"));
                GamePlayer gamePlayer2 = JsonUtility.FromJson<GamePlayer>(data.GetString("player2"));
				if (gamePlayer.playerId == GameSparksService.Instance.playerId)
				{
					m_Game.UpdatePlayer(gamePlayer, "player1");
					m_Game.UpdatePlayer(gamePlayer2, "player2");
					num = 0;
				}
				else
				{
					m_Game.UpdatePlayer(gamePlayer2, "player1");
					m_Game.UpdatePlayer(gamePlayer, "player2");
					num = 1;
				}
			}
			m_Game.currentPlayerTurn = m_Game.players[num].playerId;
			m_Game.GetCurrentPlayer().Energy += ActionEndTurn.TurnEnergyReward;
			// If the local player is not the current player, its interface is hidden.
			if (m_Game.currentPlayerTurn != m_LocalPlayer)
			{
				m_Game.GetPlayerById(m_LocalPlayer).Logic.GetPlayerInterface().Show(false, true);
			}
			if (!m_Game.GameModifiers.IsReplay)
			{
				m_Game.GetCurrentPlayer().Logic.StartTurn();
			}
			m_Game.UpdateViews(true);
		}

		public void ClearBackground()
        {
			// Called with all defaults, which means an empty arena id, so animations are removed
			// and the background turns plain black.
			_SetBackgroundTexture();
        }

		public void SetLocalMultiplayerBackground(bool isPlayerOne)
        {
			// Removes all background animations, then loads the blue texture for player one and
			// the orange one otherwise from the ingame bundle.
			foreach(Transform child in m_BackgroundAnimationsContainer)
            {
				Destroy(child.gameObject);
            }

			string fileName = isPlayerOne ? "BgDeviceBlue" : "BgDeviceOrange";
			fileName += ".png";
			m_BackgroundTexture.sprite = UI.ResourceManager.LoadResource<Sprite>(fileName, "Textures/Backgrounds/", "ingame_backgrounds", "ingame");
		}

		public void ClearBackgroundShips()
        {
			if(m_BackgroundAnimationsContainer != null)
            {
				// Only the first animation child is searched for CommanderBackground. A missing
				// container, child or object leaves everything untouched.
				Transform anim = m_BackgroundAnimationsContainer.childCount > 0 ? m_BackgroundAnimationsContainer.transform.GetChild(0) : null;
				Transform commanderSprite = anim != null ? anim.Find("CommanderBackground") : null;
				if (commanderSprite != null)
				{
					Destroy(commanderSprite.gameObject);
				}
			}
		}

		public void SetMainMenuBackground(bool setCommanderShips, bool showAnimation = true)
		{
			_SetBackgroundTexture("MainMenu", showAnimation, setCommanderShips);
		}

		public void SetSettingsMenuBackground()
		{
			_SetBackgroundTexture("Settings");
		}

		public void SetArenaBackground(string id, bool showAnimation, bool grayscale = false, string bundleTag = "frontend")
        {
            FENLEREN.Debugging.M.Log("GameController", "SetArenaBackground " + id);
			_SetBackgroundTexture(id, showAnimation, false, grayscale, bundleTag);
        }

		private void _SetBackgroundTexture(string arenaId = "", bool showAnimation = false, bool setCommanderShips = false, bool grayscale = false, string bundleTag = "frontend")
		{
            // Classic is stripped, so ClassicPacific loads the same textures and animations as
            // Pacific.
            arenaId = arenaId.Replace("Classic", string.Empty);

			//Clear the animations 
			foreach (Transform child in m_BackgroundAnimationsContainer)
			{
				Destroy(child.gameObject);
			}

			// An empty id, which is the default, leaves a black background with no sprite and no
			// animation.
			if (string.IsNullOrEmpty(arenaId))
			{
				m_BackgroundTexture.sprite = null;
				m_BackgroundTexture.color = Color.black;
				return;
			}

			bool mainMenuBg = (arenaId == "MainMenu");
			bool settingsBg = (arenaId == "Settings");
			Sprite bgSprite;
			if (mainMenuBg)
			{
                bgSprite = UI.ResourceManager.LoadResource<Sprite>("BgMainMenu.png", "Textures/Backgrounds/", "frontend_backgrounds", bundleTag);
            }
			else if(settingsBg)
			{
                bgSprite = UI.ResourceManager.LoadResource<Sprite>("BgSettingsMenu.png", "Textures/Backgrounds/", "frontend_backgrounds", bundleTag);
            }
			else
			{
				bgSprite = UI.ResourceManager.LoadArenaBackgroundTexture(arenaId, arenaId, bundleTag);

				// Only arena ids update m_ArenaId, so menu backgrounds keep the last arena for
				// EnterGame.
				m_ArenaId = arenaId;
			}

			m_BackgroundTexture.sprite = bgSprite;
			// Black shows when no sprite loaded. White leaves the sprite's colours unchanged.
			m_BackgroundTexture.color = bgSprite == null ? Color.black : Color.white;

			m_BackgroundTexture.GetComponent<UnityEngine.UI.Extensions.SoftMaskScript>().GrayscaleAmount = grayscale ? 1 : 0;

			if (showAnimation)
			{
				// The prefab name is Bg{id}Animations, for example BgMainMenuAnimations. Nothing
				// is instantiated if it fails to load.
				var animPrefab = UI.ResourceManager.LoadAnimation(string.Format("Bg{0}Animations", arenaId), bundleTag);
				GameObject anim = animPrefab != null ? Instantiate(animPrefab, m_BackgroundAnimationsContainer) : null;

				if (anim != null && mainMenuBg)
				{
					//Add commander ships depending on equipped commander
					string commanderId = string.IsNullOrEmpty(AppController.Instance.User.equipedCommanderId) ? "ENG" : AppController.Instance.User.equipedCommanderId;
					Sprite commanderSprite = UI.ResourceManager.LoadCommanderBackgroundTexture(commanderId + "_BACKGROUND", commanderId, bundleTag);

					Image commanderSpriteImage = anim.transform.Find("CommanderBackground").GetComponent<Image>();
					if (setCommanderShips)
					{
						commanderSpriteImage.sprite = commanderSprite;
					}
					else
					{
						Destroy(commanderSpriteImage.gameObject);
					}
				}
			}
		}

		public void ForfeitGame()
		{
			// Restores the frontend music, fading over 1 second to the user's volume, and resets
			// the feedback flag. It cancels matchmaking only if it is active, then EndGame
			// forfeits any unfinished game.
			Battleship.Audio.AudioSystem.Instance.PlayMusic(Battleship.Audio.EAudioFile.MusicFrontend);
			Battleship.Audio.AudioSystem.Instance.FadeMusicToValue(AppController.Instance.User.gameSettings.musicVolume, 1.0f);
			FeedbackController.Instance.ForceResetFlag();
			if (GameSparksService.Instance.gsChallengesHandler != null && GameSparksService.Instance.gsChallengesHandler.IsMatchmaking())
			{
				GameSparksService.Instance.gsChallengesHandler.CancelMatchmaking();
			}
			GameController.Instance.EndGame();
		}

        public bool IsClickDown()
        {
            // The V key counts as a click exactly like the left mouse button, here and in IsClick
            // and IsClickUp.
            return Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.V);
        }

        public bool IsClick()
        {
            return Input.GetMouseButton(0) || Input.GetKey(KeyCode.V);

        }

        public bool IsClickUp()
        {
            return Input.GetMouseButtonUp(0) || Input.GetKeyUp(KeyCode.V);
        }

        public bool IsOverCell()
        {
            // True when the pointer is not over any UI object.
            return !IsPointerOverGameObject();
        }


        public Vector2 GetCellScreenPosition()
        {
            // The mouse position's z component is dropped by the conversion to Vector2.
            return Input.mousePosition;
        }

    }
}
