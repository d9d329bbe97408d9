/*
 * Shows the turn-start banner as one queued feedback item. The constructor instantiates the banner
 * under the animations overlay, placed offscreen with a transparent background. OnStart shows it
 * and chains three tweens. First the background slides in and fades in. Next the label crosses the
 * centre while the optional energy feedback starts. Last the background fades and the label flies
 * off, after which the banner is destroyed and the item reports finished. A left mouse release
 * skips the sequence unless the pause menu is the top menu.
 */
using Battleship.Audio;
using Battleship.Data;
using Battleship.Feedback;
using Battleship.UI;
using Battleship.UI.MenuSystem;
using FENLEREN;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship
{
    public class FeedbackTurnBanner : IFeedback
    {
        public StartTurnBanner startTurnBanner { get => m_StartTurnBanner; }

        private StartTurnBanner m_StartTurnBanner;
        private bool m_PlayerTurn;
        private float m_ScreenWidth;

        private float m_LabelStartOffset;
        private float m_LabelEndOffset;

        private float m_BannerStartOffset;
        private float m_BannerEndOffset;

        /// <summary>
        /// The label travels from -50 to +50 on the player's turn and from +50 to -50 otherwise.
        /// </summary>
        private float m_TextOffset = 50;

        private bool m_Finished;

        private FeedbackRewardEnergyTurn m_EnergyFeedback;

        private EClientType m_ClientType;
        
        /// <summary>
        /// The full sequence lasts 0.2 + 0.5 + 0.25 = 0.95 seconds when it is not skipped.
        /// </summary>
        private static float ENTRY_TIME  = 0.2f;
        private static float SHOWING_TIME = 0.5f;
        private static float EXIT_TIME    = 0.25f;

        public FeedbackTurnBanner(bool playerTurn, string playerName, FeedbackRewardEnergyTurn energyFeedback, EGameMode gameMode, EClientType clientType)
        {
            var parent = MenuManager.Instance.AnimationsOverlay.transform;
            m_StartTurnBanner = MonoBehaviour.Instantiate(MenuManager.Instance.StartTurnBannerPrefab, parent);
            m_StartTurnBanner.Init(playerTurn, playerName);

            //Set energy active accordingly, only in commander mode and if it's players turn
            m_StartTurnBanner.energyBonusImage.gameObject.SetActive(playerTurn && gameMode == EGameMode.Commanders);
            m_ScreenWidth     = Screen.width;
            m_PlayerTurn      = playerTurn;
            m_EnergyFeedback  = energyFeedback;
            m_ClientType = clientType;

            // Offsets mirror by side. With a 1080-pixel-wide screen on the player's turn, the
            // banner enters from x = -1080 and the label later exits toward x = +1080; on the
            // opponent's turn the signs flip.
            m_LabelStartOffset = m_PlayerTurn ? -m_TextOffset :  m_TextOffset;
            m_LabelEndOffset   = m_PlayerTurn ?  m_TextOffset : -m_TextOffset;
            
            m_BannerStartOffset = m_PlayerTurn ?  -m_ScreenWidth : m_ScreenWidth; 
            m_BannerEndOffset   = m_PlayerTurn ?   m_ScreenWidth : -m_ScreenWidth; 
            
            m_StartTurnBanner.Label.transform.localPosition = Vector3.right * m_LabelStartOffset;
            m_StartTurnBanner.BannerBackground.transform.localPosition = Vector3.right * m_BannerStartOffset;
            m_StartTurnBanner.BannerBackground.color = new Color(1f, 1f, 1f, 0f);
        }

        public bool IsFinished()
        {
            return m_Finished;
        }

        /// <summary>
        /// Nothing to clean up here, because the banner object is destroyed either by the exit
        /// tween or by a skip in OnUpdate.
        /// </summary>
        public void OnEnd(){}

        public void OnStart()
        {
            MenuManager.Instance.AnimationsOverlay.SetVisible(true);
            // The transition sound is not played for a LocalMultiplayerClient.
            if(m_ClientType != EClientType.LocalMultiplayerClient)
            {
               AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundBattleFeedbackBannerTransition, true);
            }
            
            m_StartTurnBanner.gameObject.SetActive(true);
            _EnterBanner();
        }

        public void OnUpdate()
        {
            // A skip destroys the banner at once and stops the tweens on it. It is ignored while
            // the pause menu is the top menu.
            if (Input.GetMouseButtonUp(0))
            {
                if (MenuManager.Instance.GetTopMenu(true).GetType() != typeof(PauseMenu))
                {
                    m_Finished = true;
                    LeanTween.cancelAll(m_StartTurnBanner.gameObject);
                    MonoBehaviour.Destroy(m_StartTurnBanner.gameObject);
                }
            }
        }

        private void _EnterBanner()
        {
            // The tween value runs from 1 to 0, so the background moves from the start offset to x
            // = 0 while going from transparent to opaque white.
            LeanTween.value(m_StartTurnBanner.gameObject, 1f, 0f, ENTRY_TIME)
                .setOnUpdate((dt) =>
                {
                    m_StartTurnBanner.BannerBackground.color = Color.Lerp(Color.white, new Color(1f, 1f, 1f, 0f), dt);
                    m_StartTurnBanner.BannerBackground.transform.localPosition = Vector3.right * (dt * m_BannerStartOffset);
                })
                .setOnComplete(() =>
                {
                    _MoveLabel();
                });
        }

        private void _MoveLabel()
        {
            // The energy feedback gets this banner and the show and exit durations, and its flight
            // starts together with the label tween.
            if (m_EnergyFeedback != null)
            {
                m_EnergyFeedback.StartFlying(this, SHOWING_TIME, EXIT_TIME);
            }
            LeanTween.value(m_StartTurnBanner.gameObject, m_LabelStartOffset, m_LabelEndOffset, SHOWING_TIME)
                .setOnUpdate((dt) =>
                {
                    m_StartTurnBanner.Label.transform.localPosition = Vector3.right * dt;
                })
                .setOnComplete(() =>
                {
                    _ExitBanner();
                });
        }

        private void _ExitBanner()
        {
            // Captured once, so the label moves from where the centre tween left it to the banner
            // end offset, not from its original start.
            var labelStartPos = m_StartTurnBanner.Label.transform.localPosition;
            LeanTween.value(m_StartTurnBanner.gameObject, 0, 1, EXIT_TIME)
                .setOnUpdate((dt) =>
                {
                    var cCol = Color.Lerp(Color.white, new Color(1f, 1f, 1f, 0f), dt);
                    m_StartTurnBanner.BannerBackground.color  = cCol;
                    m_StartTurnBanner.Label.transform.localPosition  = Vector3.Lerp(labelStartPos, Vector3.right * m_BannerEndOffset, dt);

                    // Fades the energy icon only when the constructor enabled it.
                    if (m_StartTurnBanner.energyBonusImage.gameObject.activeSelf)
                    {
                        m_StartTurnBanner.energyBonusImage.color = cCol;
                    }
                })
                .setOnComplete(() =>
                {
                    // The controller sees the flag on its next Update and then calls OnEnd.
                    MonoBehaviour.Destroy(m_StartTurnBanner.gameObject);
                    m_Finished = true;
                });
        }
    }
}
