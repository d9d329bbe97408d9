/*
 * Shows the win or loss banner at the end of a match. The constructor instantiates the banner
 * under the animations overlay, so it exists before the feedback runs and its owner can destroy it
 * later through EndGameBanner. OnStart closes an open pause menu, blocks gameplay input, plays the
 * win or loss sound and scales the banner in. The step finishes 2.5 s after the scale-in, and the
 * frontend music fades in near the end of the sound; OnEnd gives input back.
 */
using System;
using Battleship.Audio;
using Battleship.Feedback;
using Battleship.UI;
using Battleship.UI.MenuSystem;
using Battleship.UI.VFX;
using Battleship.View;
using UnityEngine;

namespace Battleship
{
    public class FeedbackEndGameBanner : IFeedback
    {
        private EndGameBanner m_EndGameBanner;
        private bool m_PlayerWin;
        private float m_MusicStartVol;
        private bool m_Finished;
        public EndGameBanner EndGameBanner
        {
            get
            {
                return m_EndGameBanner;
            }
        }

        public FeedbackEndGameBanner(bool playerWin)
        {
            m_PlayerWin = playerWin;
            Transform parent = MenuManager.Instance.AnimationsOverlay.transform;
            m_EndGameBanner = UnityEngine.Object.Instantiate(
                MenuManager.Instance.EndGameBannerPrefab,
                parent);
            m_EndGameBanner.Init(playerWin);
        }

        public bool IsFinished()
        {
            return m_Finished;
        }

        public void OnEnd()
        {
            MenuManager.Instance.GetMenu<GameplayMenu>().ToggleInput(true);
        }

        public void OnStart()
        {
            // The pause menu is hidden only when it is active and not showing a prompt.
            if (!m_Finished)
            {
                var pauseMenu = MenuManager.Instance.GetMenu<PauseMenu>();
                if (
                    pauseMenu != null &&
                    pauseMenu.gameObject.activeSelf &&
                    !pauseMenu.ShowingPrompt)
                {
                    PauseMenu.Hide(MenuAnimator.EAnimation.NoOverride);
                }
            }
            MenuManager.Instance.AnimationsOverlay.SetVisible(true);
            MenuManager.Instance.GetMenu<GameplayMenu>().ToggleInput(false);
            // The banner starts at zero scale so the tween can grow it in.
            m_EndGameBanner.Banner.transform.localScale = Vector3.zero;
            m_EndGameBanner.gameObject.SetActive(true);

            var audioFileId = m_PlayerWin
                ? EAudioFile.SoundWinCelebration
                : EAudioFile.SoundLoseSadness;
            var audioClip = AudioSystem.Instance.PlayAudioFile(audioFileId, false);
            _EnterBanner(audioClip);
        }
        public void OnUpdate() { }

        private void _EnterBanner(AudioClip audioClip)
        {
            float musicFadeDuration = 1.0f;
            float animTime = 0.5f;
            float waitTime = 2.5f;
            // Scales the banner from 0 to 1 over 0.5 s with an ease-out curve; the value passed to
            // the update callback is the scale factor.
            LeanTween.value(m_EndGameBanner.gameObject, 0, 1, animTime)
                .setOnUpdate((float dt) =>
                {
                    m_EndGameBanner.Banner.transform.localScale = Vector3.one * dt;
                })
                .setEaseOutCirc()
                .setOnComplete(() =>
                    {
                        // Frontend music starts 1 s before the win or loss sound ends and fades up
                        // to the user's music volume over that 1 s; for a 4 s sound that is 3 s
                        // after the scale-in.
                        LeanTween.delayedCall(audioClip.length - musicFadeDuration, () =>
                        {
                            AudioSystem.Instance.PlayMusic(EAudioFile.MusicFrontend, true);
                            AudioSystem.Instance.FadeMusicToValue(
                                AppController.Instance.User.gameSettings.musicVolume, musicFadeDuration, null);
                        });
                        // The feedback finishes 2.5 s after the scale-in, which can be before the
                        // sound ends or the music starts.
                        LeanTween.delayedCall(waitTime, () =>
                        {
                            m_Finished = true;
                        });
                    });
        }


    }
}
