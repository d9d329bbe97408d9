/*
 * Shows the end-of-game winner banner. The constructor instantiates the banner prefab under the
 * animations overlay, initialises it with the winner's name, player index and commander, and
 * caches its parts. OnStart hides an open pause menu, shows the overlay, blocks gameplay input and
 * plays the victory sound. It then runs three tweens together: the commander fades in and, when it
 * finishes, the labels enter; the glow scales up; and the banner sweeps in. After the banner
 * finishes, the frontend music is scheduled and IsFinished turns true 2.5 s later. OnEnd gives
 * gameplay input back.
 */
using System;
using Battleship.Audio;
using Battleship.Data;
using Battleship.Feedback;
using Battleship.UI;
using Battleship.UI.MenuSystem;
using FENLEREN;
using FENLEREN.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship {
    public class FeedbackEndGameBannerLMHost : IFeedback {
        private EndGameBannerLMHost m_EndGameBanner;
        public EndGameBannerLMHost EndGameBanner {
            get {
                return  m_EndGameBanner;
            }
        }
        private int m_PlayerIndexWin = -1;
        private float m_MusicStartVol;
        private bool m_Finished;
        private Image m_Commander;
        private Transform m_Banner;
        private TextMeshProUGUI[] m_BannerLabels;
        private Image m_Glow;
    
        public FeedbackEndGameBannerLMHost(Game game) {
            GamePlayer winningPlayer = game.GetPlayerById(game.winnerId);
            Transform tParent = MenuManager.Instance.AnimationsOverlay.transform;
            m_EndGameBanner = UnityEngine.Object.Instantiate(MenuManager.Instance.EndGameBannerLMHostPrefab, tParent);
            // The winner is looked up by the game's winnerId, and its index comes from the game's
            // own player order.
            m_EndGameBanner.Init(winningPlayer.playerdisplayName, game.GetPlayerIndex(winningPlayer), winningPlayer.commanderId);
            
            // These parts are cached so the tweens below can drive them without going back through
            // the banner object.
            m_Commander = m_EndGameBanner.Commander;
            m_Banner = m_EndGameBanner.Banner;
            m_BannerLabels = m_EndGameBanner.Labels;
            m_Glow = m_EndGameBanner.Glow;
        }

        public bool IsFinished() {
            return m_Finished;
        }

        public void OnEnd() {
            MenuManager.Instance.GetMenu<GameplayMenu>().ToggleInput(true);
        }

        public void OnStart() {
            // The pause menu is only closed before the banner has finished, and it stays open
            // while it is showing a prompt.
            if (!m_Finished) {
                // Close menus if open
                PauseMenu pm = MenuManager.Instance.GetMenu<PauseMenu>();
                if (pm != null && pm.gameObject.activeSelf && !pm.ShowingPrompt) {
                    SimpleMenu<PauseMenu>.Hide(MenuAnimator.EAnimation.NoOverride);
                }
            }
            
            MenuManager.Instance.AnimationsOverlay.SetVisible(true);
            // Input stays blocked for the whole banner and is only turned back on in OnEnd.
            MenuManager.Instance.GetMenu<GameplayMenu>().ToggleInput(false);
            
            m_EndGameBanner.gameObject.SetActive(true);
            EAudioFile victorySong = EAudioFile.SoundWinCelebration2;
            // The returned clip's length is used later to time the switch to frontend music.
            AudioClip victorySongClip = AudioSystem.Instance.PlayAudioFile(victorySong, false);
            _ShowCommander();
            _ShowGlow();
            _EnterBanner(victorySongClip);
        }

        public void OnUpdate() {
            
        }

        // Animate in Commander
        private void _ShowCommander() {
            var sColor = new Color(1, 1, 1, 0);
            var eColor = new Color(1, 1, 1, 1);
            m_Commander.color = sColor;
            m_Commander.gameObject.SetActive(true);
            // The labels start entering only when this 0.35 s fade completes.
            LeanTween.value(m_Commander.gameObject, f => { m_Commander.color = Color.Lerp(sColor, eColor, f); }, 0, 1f, 0.35f).setOnComplete(_EnterLabels);
        }

        // Animate in Glow
        private void _ShowGlow() {
            Vector3 start = Vector3.zero;
            Vector3 end = Vector3.one;
            m_Glow.transform.localScale = start;
            // The scale follows the curve's value at each step, not the raw linear progress, over
            // 0.65 s.
            AnimationCurve curve = Utils.GetAnimationCurveBounce();
            
            LeanTween.value(m_Glow.gameObject, f => {
                float val = curve.Evaluate(f);
                m_Glow.transform.localScale = Vector3.Lerp(start, end, val);
            }, 0, 1f, 0.65f);
        }
        
        private void _EnterLabels() {
            for (int i = 0; i < m_BannerLabels.Length; i++) {
                TextMeshProUGUI label = m_BannerLabels[i];
                RectTransform lrt = label.transform as RectTransform;
                // endPos is the label's resting anchored position. Moving its world x to 0 and
                // then reading the anchored position gives the slide's start point.
                Vector2 endPos = new Vector2(lrt.anchoredPosition.x, lrt.anchoredPosition.y);
                lrt.position = new Vector3(0, lrt.position.y, lrt.position.z);
                Vector2 startPos = new Vector2(lrt.anchoredPosition.x, lrt.anchoredPosition.y);

                Color startCol = new Color(1, 1, 1, 0);
                Color endCol = new Color(1, 1, 1, 1);

                // Labels are staggered 0.1 s apart. For example, the label at i = 2 starts 0.2 s
                // after the commander fade ends and slides for 0.25 s.
                LeanTween.delayedCall((i*0.1f), () => {
                    LeanTween.value(label.gameObject, f => {
                            lrt.anchoredPosition = Vector2.Lerp(startPos, endPos, f);
                            label.color = Color.Lerp(startCol, endCol, f);
                        },0, 1f, 0.25f);
                });
            }
        }

        // Animate in banner
        private void _EnterBanner(AudioClip audioClip) {
            const float musicFadeDuration = 1.0f;
            const float bannerDuration = 0.5f;
            const float waitTime = 2.5f;
            
            // The 0–1 progress is eased out-circ over 0.5 s and handed to the banner, which
            // decides how to draw it.
            LeanTween.value(m_Banner.gameObject, 0, 1f, bannerDuration)
            .setOnUpdate(dt => {
                m_EndGameBanner.SetBannerProgress(dt);
            })
            .setEaseOutCirc()
            .setOnComplete(() => {
                // The music switch starts 1 s before the victory clip would end, counted from
                // banner completion. For example, a 4 s clip gives frontend music 3 s after the
                // banner is in, fading to the user's volume over 1 s.
                LeanTween.delayedCall(audioClip.length - musicFadeDuration, () => {
                    AudioSystem.Instance.PlayMusic(EAudioFile.MusicFrontend, true);
                    AudioSystem.Instance.FadeMusicToValue(AppController.Instance.User.gameSettings.musicVolume, musicFadeDuration, null);
                });
                // The finished flag does not depend on the music. It turns true 2.5 s after the
                // banner tween ends, which is 3 s after OnStart.
                LeanTween.delayedCall(waitTime,() => {
                    m_Finished = true;
                });
            });
        }
    }
}
