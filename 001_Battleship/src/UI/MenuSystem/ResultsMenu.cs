using System;
using System.Collections.Generic;
using Battleship.Audio;
using Battleship.Data;
using Battleship.GameSparks;
using static Battleship.GameSparks.GSMatchmaking;
using Battleship.UI;
using FENLEREN.Analytics;
using TMPro;
#if UNITY_IOS
#endif
using FENLEREN.Debugging;
using UE = UnityEngine;

namespace Battleship.UI.MenuSystem
{
    //Script that displays the game results
    public class ResultsMenu : Menu<ResultsMenu>
	{
        #region Variables
        [UE.Header("ResultsMenu specific")]
        [UE.SerializeField]
        private TextMeshProUGUI m_TurnsLabel;

        [UE.SerializeField]
        private PlayerPanel m_PlayerPanel;

        [UE.SerializeField]
        private PlayerPanel m_OpponentPanel;

        [UE.SerializeField]
        private PlayerResults m_PlayerResults;

        [UE.SerializeField]
        private PlayerResults m_OpponentResults;

        [UE.SerializeField]
        private UE.Transform m_ResultsLabelContainer;

        [UE.SerializeField]
        private UE.Transform m_TableEntryPrefab;

        [UE.SerializeField]
        private UE.UI.Button m_ContinueButton;

        [UE.SerializeField]
        private UE.UI.Image m_Background;

        private ResultsArgs m_ResultsArgs;
        private Game m_Game;
        private GamePlayer m_Player;
        private GamePlayer m_Opponent;
        private List<TextMeshProUGUI> m_AllLabels;

        private Lobby m_CurrentLobby;
        private float m_CurrentWait;
        private bool m_CheckRematchCalled;
        private bool m_RematchReadySent;
        #endregion

        #region Opened/Closed Callbacks

        //Set up the results (score, stars, rewards etc.) and show it
        public static void Show(ResultsArgs args)
        {
            ResultsMenu.Open(args);
        }

        public void PlaySoundEffect()
        {
            AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundCommandersBannerSlidingDown);
        }

        protected override void Setup()
        {
            this.m_ResultsArgs = this.m_BaseArgs as ResultsArgs;
            String bgFileName = "BgSettingsMenu";
            bgFileName += ".png";
            m_Background.sprite = ResourceManager.LoadResource<UE.Sprite>(bgFileName, "Textures/Backgrounds/", "frontend_backgrounds", "frontend");
            m_CurrentWait = 0;
            m_CurrentLobby = null;
            m_CheckRematchCalled = false;

            m_Game = m_ResultsArgs.game;
            m_Player = m_Game.GetLocalPlayer();
            m_Opponent = m_Game.GetOpponentForPlayer(m_Player.playerId);

            switch (m_Player.logicType)
            {
                // Only humans can have flag and avatar
                case GamePlayer.ELogicType.Human:
                    m_PlayerPanel.SetPlayerInfo(m_Player.User);
                    break;
                case GamePlayer.ELogicType.AI:
                    m_PlayerPanel.SetAIInfo(m_Player.commanderId);
                    break;
                case GamePlayer.ELogicType.Remote:
                    var playerData = m_Game.LMPlayers[0];
                    m_PlayerPanel.SetPlayerInfo(playerData.DisplayName, playerData.Rank, playerData.Commander);
                    break;
            }

            if (m_Game.OpponentInfo != null)
            {
                var data = m_Game.OpponentInfo;
                m_OpponentPanel.SetPlayerInfo(data.DisplayName, data.Rank, m_Opponent.commanderId);
                if (data.Avatar != null)
                {
                    m_OpponentPanel.SetAvatar(data.Avatar);
                }
            }
            else if (m_Opponent.logicType == GamePlayer.ELogicType.AI)
            {
                m_OpponentPanel.SetAIInfo(m_Opponent.commanderId);
            }
            else if (m_Opponent.logicType == GamePlayer.ELogicType.Remote)
            {
                var data = m_Game.LMPlayers[1];
                m_OpponentPanel.SetPlayerInfo(data.DisplayName, data.Rank, data.Commander);
            }

            m_TurnsLabel.text = string.Format(Utils.GetTranslation("Results/Text/Turns") + "\n<size={0}>{1}</size>",
                m_TurnsLabel.fontSize * 1.5f,
                m_ResultsArgs.game.currentTurn);


            for (int i = 0; i < 7; i++)
            {
                EResultStats rs = (EResultStats)i;
                if (rs == EResultStats.Score)
                {
                    _InsertEntry("", 42f, 0.5f);
                    _InsertEntry(Utils.GetTranslation("Results/Text/" + rs), 60f, 1.5f);
                }
                else if (rs != EResultStats.HitStreak)
                {
                    _InsertEntry(Utils.GetTranslation("Results/Text/" + rs), 42f, 1f);
                }
            }

            m_PlayerResults.Init(m_Game, m_Player);
            m_OpponentResults.Init(m_Game, m_Opponent);

            m_AllLabels = new List<TextMeshProUGUI>();
            m_AllLabels.Add(m_TurnsLabel);
            m_AllLabels.AddRange(m_ResultsLabelContainer.GetComponentsInChildren<TextMeshProUGUI>());
            m_AllLabels.AddRange(m_PlayerResults.GetComponentsInChildren<TextMeshProUGUI>());
            m_AllLabels.AddRange(m_OpponentResults.GetComponentsInChildren<TextMeshProUGUI>());

            for (int i = 0; i < m_AllLabels.Count; i++)
            {
                m_AllLabels[i].color = new UE.Color(1, 1, 1, 0);
            }
        }

        // for animation after results completed
        public void CheckWinner()
        {
            m_PlayerResults.FlagWinner();
            m_OpponentResults.FlagWinner();
        }

        private void UpdateContinueButtonStatusFromAnimation()
        {
            if (m_Game.ClientType == EClientType.LocalMultiplayerHost)
            {
                if (string.IsNullOrEmpty(m_ResultsArgs.game.LMHostOwnerId))
                {
                    m_ContinueButton.gameObject.GetComponentInChildren<I2.Loc.Localize>().SetTerm("Rewards/Button/MainMenu");
                    m_ContinueButton.gameObject.SetActive(true);
                }
                else
                {
                    m_ContinueButton.gameObject.SetActive(false);
                }
            }
            else
            {
                m_ContinueButton.gameObject.SetActive(true);
            }
        }

        public void FadeLabels()
        {
            var allLabels = m_AllLabels.ToArray();
            int count = allLabels.Length;

            LeanTween.value(gameObject, 0, 1, 1)
                .setOnUpdate((float val) =>
                {
                    for (int i = 0; i < count; i++)
                    {
                        allLabels[i].color = new UE.Color(1, 1, 1, val);
                    }
                });
        }

        private UE.Transform _InsertEntry(string entryText = "", float fontMaxSize = 42, float entryScaleWeight = 1)
        {
            UE.Transform entry = UE.Object.Instantiate(m_TableEntryPrefab, m_ResultsLabelContainer);
            TextMeshProUGUI tmp = entry.GetComponentInChildren<TextMeshProUGUI>();
            tmp.text = entryText;
            tmp.fontSizeMax = fontMaxSize;
            tmp.color = new UE.Color(1, 1, 1, 0);
            entry.GetComponent<UE.UI.LayoutElement>()
                .preferredHeight *= entryScaleWeight;
            return entry;
        }

        public static void Hide()
        {
            ResultsMenu.Close();
        }

        public override void OnBackPressed()
        {
            // by default, the code is closing the menu, we don't want are Results to act in the same way, so we are overriding the behaviour
        }

        private void _Cleanup()
        {
            m_PlayerResults.Cleanup();
            m_OpponentResults.Cleanup();
            foreach (UE.Transform child in m_ResultsLabelContainer)
            {
                UE.Object.Destroy(child.gameObject);
            }
        }

        protected override void Update()
        {
            base.Update();
        }

        public void OnContinueClicked()
        {
            _Cleanup();
            if (m_ResultsArgs.game.ClientType == EClientType.LocalMultiplayerHost)
            {
                if (!string.IsNullOrEmpty(m_Game.LMHostOwnerId))
                {
                    AudioSystem.Instance.FadeMusicToValue(AppController.Instance.User.gameSettings.musicVolume * 0.25f, 0.5f);
                    RewardsMenu.Show(m_ResultsArgs);
                }
                else
                {
                    GameSparksService.Instance.gsChallengesHandler.CancelMatchmaking();
                    GameSparksService.Instance.gsChallengesHandler.ForceExitLobby(null);
					_Cleanup();
					MenuManager.Instance.ResetToMainMenu();
				}
            }
            else
            {
                AudioSystem.Instance.FadeMusicToValue(AppController.Instance.User.gameSettings.musicVolume * 0.25f, 0.5f);
                RewardsMenu.Show(m_ResultsArgs);
			}
        }
        #endregion
    }
}
