/*
 * Shows the post-match results screen: mission progress bars, rank progress and player badge,
 * followed by a scripted sequence of reward animations, then the main-menu and rematch buttons.
 * Setup records mission progress for the finished game and turns each gain into IFeedback steps in
 * m_AnimationQueue. These cover bar fills, medal flights, rank-up celebrations and mission
 * replacement. Update plays the queue strictly one step at a time: it calls OnStart, waits for
 * IsFinished, then calls OnEnd. When the queue runs dry it calls OnAnimationsCompleted, which
 * reveals the buttons and, for local multiplayer, starts the rematch handshake. The button
 * handlers call _Cleanup before leaving, which cancels every LeanTween tween and destroys the
 * mission bars.
 */
using UnityEngine;
using UnityEngine.UI;
using FENLEREN.Utils;
using FENLEREN.Debugging;
using FENLEREN.Analytics;
using Newtonsoft.Json;
using TMPro;
using System;
using System.Collections.Generic;
using Battleship.Data;
using Battleship.Missions;
using Battleship.Ranks;
using Battleship.Audio;
using Battleship.Feedback;
using Battleship.GameSparks;

using Debug = UnityEngine.Debug;
using GSGSData = GameSparks.Core.GSData;
using Lobby = Battleship.GameSparks.GSMatchmaking.Lobby;

namespace Battleship.UI.MenuSystem
{
    /// <summary>
    /// Menu&lt;RewardsMenu&gt; supplies Open, Close, Update and the Setup hook; everything below is
    /// driven from Setup and the per-frame Update.
    /// </summary>
    public class RewardsMenu : Menu<RewardsMenu>
    {
        /// <summary>
        /// Flies a clone of a mission's medal icon along a curve onto the rank bar's medal icon,
        /// then pulses the target and flashes a rotating glow behind it.
        /// </summary>
        public class FeedbackMedal : IFeedback
        {
            Image m_Medal = null;
            Image m_Target = null;
            Image m_Origin = null;
            Image m_Glow = null;

            Vector3 m_Scale = Vector3.one;
            Vector3 m_StartPos = Vector3.zero;
            Vector3 m_EndPos = Vector3.zero;
            Vector2 m_StartSizeDelta = Vector2.zero;
            Vector2 m_EndSizeDelta = Vector2.zero;

            const float m_ScaleUpDuration = 0.35f;
            const float m_ScaleDownDuration = 0.15f;
            const float m_StayDelay = 1f;

            private bool m_Finished = false;

            /// <summary>
            /// Runs at queue-build time in Setup, not when the step starts, so the glow object and
            /// the hidden medal clone exist before the animation plays. The glow starts at zero
            /// scale, so it stays invisible until the medal lands. m_Scale holds the menu's own
            /// scale so that the arc height matches the menu's scaling.
            /// </summary>
            public FeedbackMedal(Image target, Image origin)
            {
                m_Target = target;
                m_Origin = origin;

                // setup glow

                var glowGO = new GameObject("MedalGlow", typeof(Image));
                m_Glow = glowGO.GetComponent<Image>();
                if (m_Glow)
                {
                    var glowSprite = ResourceManager.LoadResource<Sprite>("GlowRays.png", "Textures/Switch/", "switch_textures", "frontend");
                    m_Glow.sprite = glowSprite;

                    // Making the glow the first sibling under the target's parent draws it behind
                    // the target and the target's siblings.
                    m_Glow.transform.SetParent(m_Target.transform.parent);
                    m_Glow.transform.SetAsFirstSibling();
                    m_Glow.rectTransform.pivot = Vector2.one * 0.5f;
                    m_Glow.rectTransform.sizeDelta = Vector2.one * 100f;
                    m_Glow.transform.position = m_Target.transform.position;
                    m_Glow.transform.localScale = Vector2.zero;
                }

                var menu = MenuManager.Instance.GetMenu<RewardsMenu>();
                if (menu != null)
                {
                    m_Scale = menu.transform.localScale;
                }

                // The clone is what moves; the original icon is hidden in OnStart, so the mission
                // bar's own hierarchy and layout are never tweened.
                m_Medal = GameObject.Instantiate(m_Origin);
                m_Medal.gameObject.SetActive(false);
            }

            public void OnStart()
            {
                FENLEREN.Singleton<AudioSystem>.Instance.PlayAudioFile(EAudioFile.SoundMissionBarCompleted, true);

                m_StartPos = m_Origin.transform.position;
                m_EndPos = m_Target.transform.position;

                
                Rect r = m_Target.rectTransform.rect;
                Rect originR = m_Origin.rectTransform.rect;
                m_StartSizeDelta = new Vector2(originR.width, originR.height);
                m_EndSizeDelta = new Vector2(r.width, r.height); 

                // Centered anchors let sizeDelta act as the absolute width and height, so the size
                // can be lerped between the two icons' rect sizes. Positions are read from the
                // live transforms in OnStart, because the layout may have moved since
                // construction.
                m_Medal.transform.localScale = Vector3.one;
                m_Medal.transform.SetParent(m_Origin.transform.parent);
                m_Medal.rectTransform.anchorMax = m_Medal.rectTransform.anchorMin = Vector2.one * 0.5f;
                m_Medal.transform.position = m_StartPos;
                m_Medal.rectTransform.sizeDelta = m_StartSizeDelta;
                m_Medal.gameObject.SetActive(true);
                m_Origin.gameObject.SetActive(false);

                // The control point sits 400 units above the start, times the menu's x scale,
                // which gives the 0.75 s flight an upward arc before it drops onto the target.
                Vector3 controlPoint = m_StartPos + Vector3.up * 400f * m_Scale.x;
                LeanTween
                .value(m_Medal.gameObject, 0f, 1f, 0.75f)
                .setOnUpdate((float val) =>
                {
                    m_Medal.transform.position = _Bezier(m_StartPos, m_EndPos, controlPoint, val);
                    m_Medal.rectTransform.sizeDelta = Vector2.Lerp(m_StartSizeDelta, m_EndSizeDelta, val);
                })
                .setOnComplete(_MedalReachedRankBar);
            }

            /// <summary>
            /// The target grows to scale + scale*f/2, so at f = 1 it is 1.5 times its original
            /// size. setLoopPingPong(1) then brings it back down, each leg lasting 0.15 s. The glow
            /// rotates by -90 degrees over 2 s and grows to 1 over 0.35 s. It holds for 1 s, then
            /// shrinks over 0.15 s, a shrink delayed by 1.35 s from now, and is finally destroyed.
            /// </summary>
            void _MedalReachedRankBar()
            {
                Vector3 scale = m_Target.transform.localScale;
                
                LeanTween.value(m_Target.gameObject, (float f) =>
                {
                    m_Target.transform.localScale = scale + scale*(f/2f);
                }, 0f, 1f, m_ScaleDownDuration)
                .setLoopPingPong(1);

                LeanTween.rotateAround(m_Glow.gameObject, Vector3.forward, -90f, 2f);
                LeanTween.value(m_Glow.gameObject, (float f) =>
                {
                    m_Glow.transform.localScale = Vector3.one * f;
                }, 0f, 1f, m_ScaleUpDuration);
                LeanTween.value(m_Glow.gameObject, (float f) =>
                {
                    m_Glow.transform.localScale = Vector3.one * f;
                }, 1f, 0f, m_ScaleDownDuration)
                .setDelay(m_StayDelay + m_ScaleUpDuration)
                .setOnComplete(() =>
                {
                    GameObject.Destroy(m_Glow.gameObject);
                });

                // The step reports finished as soon as the medal lands, so the queue moves on
                // while the pulse and glow tweens keep running on their own.
                m_Finished = true;

                FENLEREN.Singleton<AudioSystem>.Instance.PlayAudioFile(EAudioFile.SoundCollectingMedals, true);
            }

            /// <summary>
            /// Quadratic Bezier between p0 and p1 pulled toward c0. At t = 0.5 it returns 0.25*p0 +
            /// 0.5*c0 + 0.25*p1, the top of the arc.
            /// </summary>
            Vector3 _Bezier(Vector3 p0, Vector3 p1, Vector3 c0, float t)
            {
                return Mathf.Pow(1-t, 2) * p0 + 2*t * (1-t) * c0 + Mathf.Pow(t, 2) * p1;
            }

            public void OnUpdate()
            {
            }

            /// <summary>
            /// Removes the flying clone; the original medal icon stays hidden.
            /// </summary>
            public void OnEnd()
            {
                GameObject.Destroy(m_Medal.gameObject);
            }

            public bool IsFinished()
            {
                return m_Finished;
            }
        }

        /// <summary>
        /// Animates a ProgressBar's Value upward by a delta and plays a repeating tick sound while
        /// it fills. When newRank is not -1 it also resets a RankProgressBar for that rank once
        /// done.
        /// </summary>
        public class FeedbackUpdateProgress : IFeedback
        {
            ProgressBar m_ProgressBar = null;
            float m_Delta = 0f;
            int m_NewRank  = 0;
            float m_FillPercent = 0f;
            float m_FillRate = 0f;
            int m_Ticks = 0;
            bool m_Finished = false;

            /// <summary>
            /// newRank defaults to -1, which means no rank reset. In that case the bar can be any
            /// ProgressBar, because the RankProgressBar cast in OnEnd only happens when newRank is
            /// set.
            /// </summary>
            public FeedbackUpdateProgress(ProgressBar progressBar, float delta, int newRank = -1)
            {
                m_ProgressBar = progressBar;
                m_Delta = delta;
                m_NewRank = newRank;
            }

            /// <summary>
            /// The delta is clamped to the room left on the bar and then turned into a count of 5%
            /// ticks. Example: MaxValue 10, Value 7, delta 5 becomes delta 3, fill 0.3, and
            /// RoundToInt(0.3/0.05) gives 6 ticks. The tween length is the tick count times (tick
            /// clip length + 0.05 s), so the fill time matches the number of beeps.
            /// </summary>
            public void OnStart()
            {
                float progressToFull = m_ProgressBar.MaxValue - m_ProgressBar.Value;
                m_Delta = Mathf.Min(m_Delta, progressToFull);
                m_FillPercent = m_Delta / m_ProgressBar.MaxValue;
                m_FillRate = 0.05f;
                m_Ticks = Mathf.RoundToInt(m_FillPercent / m_FillRate);

                float currentProgress = m_ProgressBar.Value;
                float lastBeep = 0f;
                float counter = 0f;
                float beepSilence = 0.05f;
                SAudioFile aFile = FENLEREN.Singleton<AudioSystem>.Instance.GetAudioFile(EAudioFile.SoundMissionBarIncreasing, false);
                // stepLength is the time between beeps. The tween's total duration is derived from
                // it, so a longer clip slows the whole fill.
                float stepLength = aFile.Clip.length + beepSilence;
                float duration = m_Ticks * stepLength;
                LeanTween
                .value(m_ProgressBar.gameObject, 0f, 1f, duration)
                .setOnUpdate((float val) =>
                {
                    m_ProgressBar.Value = currentProgress + val*m_Delta;
                    // counter is advanced only after the check, and both counter and lastBeep
                    // start at 0. The first beep therefore sounds one step after the fill begins,
                    // and later beeps follow roughly every stepLength of frame time.
                    if (counter - lastBeep >= stepLength)
                    {
                        FENLEREN.Singleton<AudioSystem>.Instance.PlayAudioFile(aFile, false, false);
                        lastBeep = counter;
                    }
                    counter += Time.deltaTime;
                })
                .setOnComplete(() =>
                {
                    m_Finished = true;
                });
            }

            public void OnUpdate()
            {
            }

            /// <summary>
            /// The reset runs only after the fill has reached its target, so the bar visibly tops
            /// out before it is re-initialised for the new rank.
            /// </summary>
            public void OnEnd()
            {
                if (m_NewRank != -1)
                {
                    M.Log("UI.RewardsMenu", "Rank bar full, refreshing...");
                    ((RankProgressBar)m_ProgressBar).ResetForRank(m_NewRank);
                }
            }

            public bool IsFinished()
            {
                return m_Finished;
            }
        }

        /// <summary>
        /// Swaps a completed mission's bar for its replacement: the bar content slides off to the
        /// right, is re-initialised with the new mission, then slides back in from the left.
        /// </summary>
        public class FeedbackEnterNewMission : IFeedback
        {
            Mission m_NewMission = null;
            MissionProgressBar m_MissionProgress = null;
            RectTransform m_MissionProgressContent = null;
            Vector3 m_DefaultPos = Vector3.zero;
            float m_ScreenOffset = 0f;
            bool m_Finished = false;

            /// <summary>
            /// The bar's first child is the moving content. Its resting position and the screen
            /// width are captured here, when Setup builds the queue, and both slides are measured
            /// from that stored position.
            /// </summary>
            public FeedbackEnterNewMission(Mission newMission, MissionProgressBar missionProgress)
            {
                m_NewMission = newMission;
                m_MissionProgress = missionProgress;
                m_MissionProgressContent = m_MissionProgress.transform.GetChild(0) as RectTransform;
                m_DefaultPos = m_MissionProgressContent.localPosition;
                m_ScreenOffset = Screen.width;
            }

            public void OnStart()
            {
                m_Finished = false;
                _OutWithTheOld();
            }

            /// <summary>
            /// Moves the content from its resting position to one screen width to the right over
            /// 0.75 s with an ease-in.
            /// </summary>
            private void _OutWithTheOld()
            {
                LeanTween
                .value(m_MissionProgress.gameObject, 0f, 1f, 0.75f)
                .setOnUpdate((float val) =>
                {
                    m_MissionProgressContent.localPosition = m_DefaultPos + Vector3.right * m_ScreenOffset * val;
                })
                .setEaseInCubic()
                .setOnComplete(_InWithTheNew);
            }

            /// <summary>
            /// A null new mission keeps the old content but still runs the slide-in. val runs from
            /// 1 to 0, so the content starts one screen width to the left and lands back on its
            /// resting position.
            /// </summary>
            private void _InWithTheNew()
            {
                if (m_NewMission != null)
                {
                    m_MissionProgress.Init(m_NewMission, false, true);
                }

                FENLEREN.Singleton<AudioSystem>.Instance.PlayAudioFile(EAudioFile.SoundMissionReplacement, false);

                LeanTween
                .value(m_MissionProgress.gameObject, 1f, 0f, 0.75f)
                .setOnUpdate((float val) =>
                {
                    m_MissionProgressContent.localPosition = m_DefaultPos + Vector3.left * m_ScreenOffset * val;
                })
                .setEaseOutCubic()
                .setOnComplete(() =>
                {
                    m_Finished = true;
                });
            }

            public void OnUpdate()
            {
            }

            public void OnEnd()
            {
            }

            public bool IsFinished()
            {
                return m_Finished;
            }
        }

        /// <summary>
        /// Plays the full-screen rank-up badge animation over the menu, then updates the real
        /// player badge to the new rank and restores the music volume.
        /// </summary>
        public class FeedbackRankUp : IFeedback
        {
            PlayerBadge m_PlayerBadge = null;
            int m_NewRank = 0;
            Animator m_RankAnimation = null;
            Image m_RankAnimationParent = null;
            PlayerBadge m_AnimatedPlayerBadge = null;
            float m_MusicStartVolume = 1;
            float m_NormalizedStartTime = 0f;
            float m_NormalizedEndTime = 0f;
            bool m_Finished = false;

            // frame numbers when animation clips for specific stars begin, in the first normalized animation
            static float[][] AnimationFrameOffsets = new[] {
                new []{950f, 1196f}, // 0 star => 5 stars
                new []{0f, 235f},    // 5 stars
                new []{240f, 475f},  // 1 star
                new []{480f, 715f},  // 2 stars
                new []{720f, 950f}   // 3 stars
            };
            // last frame number in the entire animation
            static float MAX_FRAMES = 1196f;

            public FeedbackRankUp(PlayerBadge playerBadge, RankProgressBar rankProgressBar, int newRank)
            {
                m_PlayerBadge = playerBadge;
                m_NewRank = newRank;
            }

            /// <summary>
            /// The animated badge is initialised one rank below the new one, and its avatar is
            /// copied from the on-screen badge. The animation therefore starts from the old rank
            /// and swaps to the new one through animation events. The steps then chain through
            /// callbacks: move the badge, fade in the dark background, play the animation.
            /// </summary>
            public void OnStart()
            {
                // start the additional UI
                GameObject animPrefab = ResourceManager.LoadAnimation("PlayerBadgeRankAnimation", "ingame");
                var animationObj = GameObject.Instantiate(animPrefab, MenuManager.Instance.AnimationsOverlay.transform);

                // find elements
                m_RankAnimationParent = animationObj.GetComponentInChildren<Image>();
                // The first Image found in the prefab serves as the dimming background. It is
                // placed last so that it draws over its siblings, and it is destroyed when the
                // step ends.
                m_RankAnimationParent.transform.SetAsLastSibling();

                // setup badge animation target
                m_RankAnimation = animationObj.GetComponentInChildren<Animator>(true);
                m_RankAnimation.gameObject.SetActive(false);

                // setup animation event callback
                PlayerBadgeAnimated animatedPlayerBadge = animationObj.GetComponentInChildren<PlayerBadgeAnimated>(true);
                animatedPlayerBadge.OnAnimationEventTriggered += BadgeAnimationEventCallback;

                // init badge
                m_AnimatedPlayerBadge = m_RankAnimation.GetComponentInChildren<PlayerBadge>();
                // The frame window read in _GetAnimationNormalizedOffsets comes from this badge's
                // BadgeStars, so it must be initialised before the offsets are computed.
                m_AnimatedPlayerBadge.Init(m_NewRank-1, false);
                m_AnimatedPlayerBadge.SetAvatar(m_PlayerBadge.Avatar);
        
                // setup animation states
                float[] offsets = _GetAnimationNormalizedOffsets();
                m_NormalizedStartTime = offsets[0];
                m_NormalizedEndTime = offsets[1];

                // The current music volume is saved because _MoveBadge mutes the music. The finish
                // callback fades the music back to this value rather than to a fixed level.
                m_MusicStartVolume = FENLEREN.Singleton<AudioSystem>.Instance.MusicAudioSource.volume;

                _MoveBadge(() =>
                {
                    _FadeBg(0f, 1f, 0.5f, () =>
                    {
                        _StartBadgeAnimation();
                    });
                });
            }

            /// <summary>
            /// Tweens only the alpha of a black colour on the background image; cb runs when the
            /// fade completes.
            /// </summary>
            void _FadeBg(float fromAlpha, float toAlpha, float duration, Action cb = null)
            {
                LeanTween
                .value(m_RankAnimationParent.gameObject, fromAlpha, toAlpha, duration)
                .setOnUpdate((float val) =>
                {
                    m_RankAnimationParent.color = new Color(0,0,0, val);
                })
                .setOnComplete(cb);
            }
            
            /// <summary>
            /// Mutes the music and snaps the animated badge onto the real badge's world position.
            /// Over 0.5 s it then moves the badge to local (0, -200) while doubling its scale. The
            /// celebration sound and the next step start only after the move finishes.
            /// </summary>
            void _MoveBadge(Action cb)
            {
                FENLEREN.Singleton<AudioSystem>.Instance.MusicAudioSource.volume = 0f;
                FENLEREN.Singleton<AudioSystem>.Instance.PlayAudioFile(EAudioFile.SoundRankBadgeAppearing, true);
                m_RankAnimation.transform.position = m_PlayerBadge.transform.position;
                m_RankAnimation.gameObject.SetActive(true);
                Vector3 startPos = m_RankAnimation.transform.localPosition;
                Vector3 endPos = Vector3.down * 200f;
                LeanTween
                .value(m_RankAnimationParent.gameObject, 0f, 1f, 0.5f)
                .setOnUpdate((float val) =>
                {
                    m_RankAnimation.transform.localPosition = Vector3.Lerp(startPos, endPos, val);
                    m_RankAnimation.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one*2f, val);
                })
                .setEaseOutCubic()
                .setOnComplete(() =>
                {
                    FENLEREN.Singleton<AudioSystem>.Instance.PlayAudioFile(EAudioFile.SoundRankUpCelebration, false);
                    cb();
                });
            }

            /// <summary>
            /// Called from animation events on the animated badge. "badge" swaps the badge art to
            /// the new rank and "label" also updates the rank number. "star" only plays a sound,
            /// and any other string is ignored.
            /// </summary>
            public void BadgeAnimationEventCallback(string type)
            {
                if (type == "badge")
                {
                    FENLEREN.Singleton<AudioSystem>.Instance.PlayAudioFile(EAudioFile.SoundRankBadgeSwitching, true);
                    m_AnimatedPlayerBadge.SetBadge(m_NewRank, false, PlayerBadge.CompanionAppBadge.Neutral);
                }
                else if (type == "label")
                {
                    FENLEREN.Singleton<AudioSystem>.Instance.PlayAudioFile(EAudioFile.SoundRankNumberChanging, true);
                    m_AnimatedPlayerBadge.SetLabel(m_NewRank);
                    m_AnimatedPlayerBadge.SetBadge(m_NewRank, false, PlayerBadge.CompanionAppBadge.Neutral);
                }
                else if (type == "star")
                {
                    FENLEREN.Singleton<AudioSystem>.Instance.PlayAudioFile(EAudioFile.SoundRankStarAddedToBadge, true);
                }
            }

            /// <summary>
            /// The clip starts at the normalized time for the badge's star count instead of from
            /// the beginning. Once the window end is reached, the animator is frozen with speed 0
            /// so it holds on the last pose. The real badge then switches to the new rank, and one
            /// second later the overlay background is removed and the step finishes.
            /// </summary>
            void _StartBadgeAnimation()
            {
                m_RankAnimation.enabled = true;
                m_RankAnimation.Play("BadgeAnimation", 0, m_NormalizedStartTime);
                CoroutineExecutor.Instance.StartCoroutine(_WaitOnAnimation(() =>
                {
                    m_RankAnimation.speed = 0f;
                    m_PlayerBadge.Init(m_NewRank, false);

                    CoroutineExecutor.Instance.DelayedExecute(() =>
                    {
                        GameObject.Destroy(m_RankAnimationParent.gameObject);
                        FENLEREN.Singleton<AudioSystem>.Instance.FadeMusicToValue(m_MusicStartVolume, 0.5f);
                        m_Finished = true;
                    }, 1f);
                }));
            }

            /// <summary>
            /// Polls every 0.1 s and stops once the state's normalizedTime reaches the window end,
            /// or as soon as the state speed is not positive.
            /// </summary>
            System.Collections.IEnumerator _WaitOnAnimation(Action onEndCallback)
            {
                bool playing = true;
                while(playing)
                {
                    var state = m_RankAnimation.GetCurrentAnimatorStateInfo(0);
                    if (state.speed > 0 && state.normalizedTime < m_NormalizedEndTime)
                    {
                        yield return new WaitForSeconds(0.1f);
                    }
                    else
                    {
                        playing = false;
                    }
                }

                onEndCallback();
            }

            /// <summary>
            /// Picks a frame window by star count modulo 5 and divides by MAX_FRAMES to get
            /// normalized times. Example: BadgeStars 7 gives 7 % 5 = 2, row {240, 475}, which
            /// yields about 0.2007 and 0.3972.
            /// </summary>
            private float[] _GetAnimationNormalizedOffsets()
            {
                int stars = m_AnimatedPlayerBadge.BadgeStars % 5;
                var startEnd = AnimationFrameOffsets[stars];

                // normalized offsetsper key
                float start = startEnd[0] / MAX_FRAMES;
                float end = startEnd[1] / MAX_FRAMES;

                return new[] { start, end };
            }

            public void OnUpdate()
            {
            }

            public void OnEnd()
            {

            }

            public bool IsFinished()
            {
                return m_Finished;
            }
        }

        /// <summary>
        /// Scene references assigned in the inspector; Setup and the feedback steps use them
        /// without null checks.
        /// </summary>
        [Header("RewardsMenu specific")]
        [SerializeField] TextMeshProUGUI m_PlayerNameLabel = null;
        [SerializeField] PlayerBadge m_PlayerBadge = null;
        [SerializeField] RankProgressBar m_PlayerRankProgress = null;
        [SerializeField] MissionProgressBar m_MissionProgressBarPrefab = null;
        [SerializeField] Transform m_MissionsContainer = null;
        [SerializeField] Button m_MainMenuButton = null;
        [SerializeField] Button m_RematchButton = null;
        [SerializeField] Image m_Background = null;

        /// <summary>
        /// One bar per mission present before this game's progress was applied, in the same order
        /// as MissionSystem's mission list.
        /// </summary>
        private List<MissionProgressBar> m_MissionProgressList = null;
        private ResultsArgs m_ResultArgs = null;
        private Game m_Game = null;
        private GamePlayer m_Player = null;

        /// <summary>
        /// m_AnimationsInitialized gates Update until Setup has finished building the queue.
        /// m_AnimationsCompleted is set once and then enables the buttons and the lobby polling.
        /// </summary>
        bool m_AnimationsInitialized = false;
        bool m_AnimationsCompleted = false;
        /// <summary>
        /// The step currently playing; null between steps. A new step is dequeued only when this is
        /// null.
        /// </summary>
        IFeedback m_CurrentAnim = null;
        Queue<IFeedback> m_AnimationQueue = null;

        ActivityPopup m_ActivityPopup = null;

        /// <summary>
        /// Cached lobby, refreshed in OnAnimationsCompleted and in _HandleLobbyStateChanged.
        /// m_CheckRematchCalled makes the client-side lobby check in Update run only once.
        /// </summary>
        Lobby m_CurrentLobby = null;
        bool m_CheckRematchCalled = false;

        bool m_IsOwner = false;

        public static void Show(ResultsArgs args)
        {
            Open(args, MenuAnimator.EAnimation.NoOverride);
        }

        void OnSteamResizeDone()
        {
            GetComponent<Animator>().enabled = false;
        }

        /// <summary>
        /// The `as` cast gives null if the menu was opened with arguments other than ResultsArgs,
        /// and the next line then throws. For a local multiplayer host, the rewarded player is the
        /// lobby owner when an owner id is set, otherwise the human player.
        /// </summary>
        protected override void Setup()
        {
            m_ResultArgs = m_BaseArgs as ResultsArgs;
            m_Game = m_ResultArgs.game;
            string bg = "BgSettingsMenu";
            bg += ".png";
            m_Background.sprite = ResourceManager.LoadResource<Sprite>(bg, "Textures/Backgrounds/",
                                                                       "frontend_backgrounds", "frontend");
            if (m_Game.ClientType == EClientType.LocalMultiplayerHost)
            {
                m_Player = string.IsNullOrEmpty(m_Game.LMHostOwnerId) ? m_Game.GetHumanPlayer() : m_Game.GetPlayerById(m_Game.LMHostOwnerId);
            }
            else
            {
                m_Player = m_Game.GetHumanPlayer();
            }

            m_AnimationsInitialized = false;
            m_AnimationsCompleted = false;

            // hide these while playing anims
            m_MainMenuButton.gameObject.SetActive(false);
            m_RematchButton.gameObject.SetActive(false);

            m_PlayerNameLabel.text = Utils.StandardizeFBDisplayName(GameSparksService.Instance.playerDisplayName);
            // The badge and rank bar show the app user's saved state before this game's rewards,
            // so the queued steps can animate from the old values to the new ones.
            m_PlayerBadge.Init(AppController.Instance.User, false);
            m_PlayerRankProgress.Init(AppController.Instance.User);

            m_MissionProgressList = new List<MissionProgressBar>();
            m_AnimationQueue = new Queue<IFeedback>();

            // queue animation steps
            // - first add stars
            // - then fill bars&medals

            m_Player.missionStats.EndGame(m_Game);
            // runningStars is the star total before any mission rewards from this game. Each
            // rank-up check adds the rewards already queued to it.
            int runningStars = -1;

            // running stars for animations shoud be user stars in the local multiplayer
            if (m_Game.ClientType == EClientType.LocalMultiplayerHost)
            {
                runningStars = AppController.Instance.User.stars;
            }
            else
            {
                runningStars = m_Player.User.stars;
            }

            // Bars are built from the mission list before FinishedGame updates it, so they show
            // each mission's pre-game progress.
            var missionStats = m_Player.missionStats;
            var initialMissions = MissionSystem.Instance.GetMissions();
            for (int i = 0; i < initialMissions.Count; ++i)
            {
                MissionProgressBar mpb = GameObject.Instantiate(m_MissionProgressBarPrefab, m_MissionsContainer);
                mpb.Init(initialMissions[i], false, true);
                m_MissionProgressList.Add(mpb);
            }

            // Replays skip FinishedGame entirely, so no mission progress or stars are applied and
            // no feedback steps are queued.
            if (!m_Game.GameModifiers.IsReplay)
            {
                // update mission progress
                MissionSystem.Instance.FinishedGame(m_Game, m_Player);

                // dirtyStars sums the star rewards of missions already handled in this loop. A
                // second completed mission therefore tests for a rank-up from the higher running
                // total.
                int dirtyStars = 0;
                var missions = MissionSystem.Instance.GetMissions();

                m_AnimationQueue.Enqueue(new FeedbackWait(0.75f)); // wait for player to appreciate the beautiful background

                // Bars and the updated mission list are matched by index. A different key at the
                // same index means that slot's mission was completed and replaced, so the bar's
                // old mission is the finished one.
                for (int i = 0; i < m_MissionProgressList.Count; i++)
                {
                    var currMpb = m_MissionProgressList[i];
                    int delta = missionStats[currMpb.Mission];
                    if (delta > 0)
                    {
                        // The per-mission gain is queued first, so the bar fills before its medal
                        // flies off.
                        m_AnimationQueue.Enqueue(new FeedbackUpdateProgress(currMpb, delta));
                        
                        // mission completed
                        if (missions[i].key != currMpb.Mission.key)
                        {
                            // spawn medal and move to rank progress
                            m_AnimationQueue.Enqueue(new FeedbackMedal(m_PlayerRankProgress.MedalIcon, currMpb.MedalIcon));

                            // check if rank up will happen
                            int starReward = currMpb.Mission.starsReward;
                            // Example: 18 stars before the game, 0 dirty and a reward of 5 gives a
                            // check from 18 to 23; RankSystem.IsRankUp reports whether that
                            // crosses a rank and returns the rank through rank.
                            int runningStarsStart = runningStars + dirtyStars;
                            int runningStarsEnd = runningStars + dirtyStars + starReward;

                            int rank;
                            bool rankUp = RankSystem.IsRankUp(runningStarsStart, runningStarsEnd, out rank);
                            if (rankUp)
                            {
                                // fill rank progress bar
                                float rem = m_PlayerRankProgress.MaxValue - m_PlayerRankProgress.Value;
                                // The fill is split at the bar's end. Example: MaxValue 10, Value
                                // 8, reward 5 gives rem 2, so the bar fills to full and resets for
                                // rank+1, then a second step adds the remaining 3. rem is read
                                // from the bar's value as it stands during Setup.
                                float remaining = starReward - rem;
                                m_AnimationQueue.Enqueue(new FeedbackUpdateProgress(m_PlayerRankProgress, rem, rank+1));
                                // When the reward exactly fills the bar, remaining is 0 and only
                                // the first fill is queued.
                                if (remaining > 0)
                                {
                                    m_AnimationQueue.Enqueue(new FeedbackUpdateProgress(m_PlayerRankProgress, remaining));
                                }

                                // play rank up animation and reset rank progress bar for new rank
                                m_AnimationQueue.Enqueue(new FeedbackRankUp(m_PlayerBadge, m_PlayerRankProgress, rank));

                                // log achievement
                                AnalyticsSystem.Instance.LogEvent(new AnalyticsEvent("AchievedRank").AddParameter("Rank", rank));
                                AnalyticsSystem.Instance.LogEvent(new AnalyticsEvent("AchievedRankString").AddParameter("Rank", "R" + rank));

                                BattleshipAchievements.Instance.SetAchieved(BattleshipAchievements.EAchievements.ACH_RANK_UP); 

                            }
                            else
                            {
                                m_AnimationQueue.Enqueue(new FeedbackUpdateProgress(m_PlayerRankProgress, starReward));
                            }

                            // replace completed mission with new one
                            m_AnimationQueue.Enqueue(new FeedbackEnterNewMission(missions[i], currMpb)); 

                            // Updated after the rank check so that the next completed mission
                            // starts from the stars this one added.
                            dirtyStars += starReward;
                        }
                    }
                }
            }

            // The queue is started only after it is fully built, so Update never sees a
            // partial queue. A replay's empty queue completes at once.
            m_AnimationsInitialized = true;   
        }

        /// <summary>
        /// With animate false the buttons appear at full size straight away. Otherwise they start
        /// at zero scale and grow on a bounce curve over 0.25 s, with the main-menu button 0.05 s
        /// behind.
        /// </summary>
        void OnAnimationsCompleted(bool animate = true)
        {
            m_RematchButton.transform.localScale = m_MainMenuButton.transform.localScale = animate
                                                                                               ? Vector3.zero
                                                                                               : Vector3.one;

            // Rematch is offered for Solo games unless the opponent info marks a fake multiplayer
            // match, for friend invites, and for local multiplayer while the lobby is still
            // Running.
            bool singlePlayer = m_Game.OpponentInfo != null && m_Game.OpponentInfo.IsFakeMPMatch;
            bool rematchAllowed = m_Game.GameModifiers.Variation == EVariation.Solo && !singlePlayer;
            bool multiplayerRematch = false;
            m_CurrentLobby = GameSparksService.Instance.gsChallengesHandler.GetCurrentLobby();
            multiplayerRematch = m_CurrentLobby != null && m_Game.GameModifiers.Variation == EVariation.LocalMultiplayer &&  m_CurrentLobby.LobbyState == Lobby.State.Running;

          
            m_RematchButton.gameObject.SetActive(rematchAllowed || m_Game.GameModifiers.Variation == EVariation.InviteFriend || multiplayerRematch);

            m_MainMenuButton.gameObject.SetActive(true);

            // rematchAllowed requires Solo, so this branch runs for every LocalMultiplayer game
            // and sends LMRematch with false; _LMRematchCallback handles the return code.
            if (!rematchAllowed && m_Game.GameModifiers.Variation == EVariation.LocalMultiplayer)
            {
                GameSparksService.Instance.gsChallengesHandler.LMRematch(false, _LMRematchCallback);
            }

            var curve = Utils.GetAnimationCurveBounce();
            if (animate)
            {
                LeanTween
                    .value(m_RematchButton.gameObject, 0f, 1f, 0.25f)
                    .setOnUpdate((float dt) =>
                                 {
                                     m_RematchButton.transform.localScale = Vector3.one * curve.Evaluate(dt);
                                 });
                LeanTween
                    .value(m_MainMenuButton.gameObject, 0f, 1f, 0.25f)
                    .setOnUpdate((float dt) =>
                                 {
                                     m_MainMenuButton.transform.localScale = Vector3.one * curve.Evaluate(dt);
                                 })
                    .setDelay(0.05f);
            }
        }

        /// <summary>
        /// The log shows the cached lobby's state before the refresh. On Quit the rematch button is
        /// hidden; on Rematch both the challenges handler and the menu manager reset for a new
        /// local multiplayer round.
        /// </summary>
        private void _HandleLobbyStateChanged()
        {
            M.Log("ResultsMenu", "Lobby changed to state: " + m_CurrentLobby.LobbyState);

            m_CurrentLobby = GameSparksService.Instance.gsChallengesHandler.GetCurrentLobby(); // refresh lobby

            if (m_CurrentLobby.LobbyState == Lobby.State.Quit)
            {
                // we should disable rematch button
                m_RematchButton.gameObject.SetActive(false);
            }
            else if (m_CurrentLobby.LobbyState == Lobby.State.Rematch)
            {
                // start rematch
                GameSparksService.Instance.gsChallengesHandler.ResetForLMRematch(false);
                MenuManager.Instance.ResetForLMRematch();
            }
        }

        /// <summary>
        /// A local multiplayer client checks the lobby once, after the menu is shown and the reward
        /// animations are done. It looks up the lobby if none is cached and hands over to
        /// _HandleLobbyStateChanged as soon as the state is no longer Running.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            if (m_ResultArgs.game.ClientType == EClientType.LocalMultiplayerClient)
            {
                if (isReadyToShow && m_AnimationsCompleted && !m_CheckRematchCalled)
                {
                    if(m_CurrentLobby == null)
                    {
                        m_CurrentLobby = GameSparksService.Instance.gsChallengesHandler.GetCurrentLobby();
                    }

                    if(m_CurrentLobby != null && m_CurrentLobby.LobbyState != Lobby.State.Running)
                    {
                        m_CheckRematchCalled = true;
                        _HandleLobbyStateChanged();
                    }
                }
            }

            // Each step's OnStart runs in the frame it is dequeued, and IsFinished is checked in
            // that same frame. After OnEnd the slot is cleared, so the next step starts one frame
            // later. An empty queue sets m_AnimationsCompleted, which stops this block from
            // running again.
            if (!m_AnimationsCompleted && m_AnimationsInitialized && m_AnimationQueue != null)
            {
                if (m_CurrentAnim == null)
                {
                    if (m_AnimationQueue.Count > 0)
                    {
                        m_CurrentAnim = m_AnimationQueue.Dequeue();
                        if (m_CurrentAnim != null)
                        {
                            m_CurrentAnim.OnStart();
                        }
                    }
                    else if (!m_AnimationsCompleted)
                    {
                        m_AnimationsCompleted = true;
                        OnAnimationsCompleted();
                        return;
                    }
                }

                if (m_CurrentAnim.IsFinished())
                {
                    if (m_CurrentAnim != null)
                    {
                        m_CurrentAnim.OnEnd();
                        m_CurrentAnim = null;
                    }
                }
                else
                {
                    m_CurrentAnim.OnUpdate();
                }
            }
        }


        public static void Hide()
        {
            Close(MenuAnimator.EAnimation.NoOverride);
        }

        public void OppDeclinedRematch()
        {
            if (m_ActivityPopup != null)
            {
                m_ActivityPopup.Failure();
            }
        }

        public void OppAcceptedRematch()
        {
            _Cleanup();
            if (m_Game.GameModifiers.Variation != EVariation.Solo)
            {
                GameSparksService.Instance.gsChallengesHandler.ClearActionRequestCallbacks();
            }
        }

        /// <summary>
        /// Stops all AudioSystem coroutines and fades the music to the user's saved volume.
        /// LeanTween.cancelAll stops every running tween, so any feedback step still playing never
        /// reaches its completion callback. The mission bars are then destroyed.
        /// </summary>
        void _Cleanup()
        {
            AudioSystem.Instance.StopAllCoroutines();
            AudioSystem.Instance.FadeMusicToValue(AppController.Instance.User.gameSettings.musicVolume, 0.5f);

            m_ActivityPopup = null;

            if (m_AnimationQueue != null)
            {
                LeanTween.cancelAll();
                m_AnimationQueue.Clear();
            }

            for (int i = 0; i < m_MissionProgressList.Count; ++i)
            {
                GameObject.Destroy(m_MissionProgressList[i].gameObject);
            }
            m_MissionProgressList.Clear();
        }

        /// <summary>
        /// Friend-invite and local multiplayer games cancel matchmaking first, and a local
        /// multiplayer client also leaves the lobby before the menu resets to the main menu.
        /// </summary>
        public void OnMainMenuClicked()
        {
            if (m_Game.GameModifiers.Variation == EVariation.InviteFriend || m_Game.GameModifiers.Variation == EVariation.LocalMultiplayer)
            {
                GameSparksService.Instance.gsChallengesHandler.CancelMatchmaking();
                if (m_Game.ClientType == EClientType.LocalMultiplayerClient)
                {
                    GameSparksService.Instance.gsChallengesHandler.ForceExitLobby(null);
                }
            }

            _Cleanup();
            MenuManager.Instance.ResetToMainMenu();
        }

        /// <summary>
        /// Solo goes straight back to HeadToHeadMenu. Local multiplayer locks the button until the
        /// callback returns code 1. Any other variation opens a waiting popup with a 10 s value and
        /// sends a friend rematch request for the same mode and arena. The RestartGame event is
        /// logged in every branch.
        /// </summary>
        public void OnRematchClicked()
        {
            if (m_Game.GameModifiers.Variation == EVariation.Solo)
            {
                _Cleanup();
                _GotoHeadToHeadMenu();
            }
            else if (m_Game.GameModifiers.Variation == EVariation.LocalMultiplayer)
            {
                m_RematchButton.interactable = false;
                GameSparksService.Instance.gsChallengesHandler.ClearActionRequestCallbacks();
                GameSparksService.Instance.gsChallengesHandler.LMRematch(true, _LMRematchCallback);
            }
            else
            {
                GameSparksService.Instance.gsChallengesHandler.ClearActionRequestCallbacks();
                m_ActivityPopup = Popup<ActivityPopup>.Show(new ActivityPopup.ActivityArgs(
                                                                "", "",
                                                                "Waiting for opponent",
                                                                "Waiting for opponent",
                                                                "Success",
                                                                "Opponent declined the rematch",
                                                                "Timed out", 10f)) as ActivityPopup;
                m_ActivityPopup.OnCancel += _OnRematchCanceled;
                m_ActivityPopup.StartActivity();
                GameSparksService.Instance.gsChallengesHandler.RematchFriend(m_Game.OpponentInfo.Id,
                                                                             m_Game.GameModifiers.GameMode,
                                                                             m_Game.arenaId, _RematchCallback);
            }

            AnalyticsSystem.Instance.LogEvent(new AnalyticsEvent("RestartGame"));
        }

        /// <summary>
        /// Unsubscribes before hiding, so the same popup cannot call this handler a second time.
        /// </summary>
        void _OnRematchCanceled()
        {
            m_ActivityPopup.OnCancel -= _OnRematchCanceled;
            Popup<ActivityPopup>.Hide();
            m_ActivityPopup = null;
        }

        void _RematchCallback(int a_retCode, GSGSData arg2)
        {
        }

        /// <summary>
        /// Code 1 re-enables the rematch button and code 2 resets the menus for a local multiplayer
        /// rematch. Code -1 only logs a warning, and 0 or any other code does nothing.
        /// </summary>
        void _LMRematchCallback(int retCode, GSGSData arg2)
        {
            M.LogF("RewardsMenu", "LMRematchCallback retCode: {0}", retCode);
            switch (retCode)
            {
                case 0:
                    break;
                case 1:
                    m_RematchButton.interactable = true;
                    break;
                case 2:
                    MenuManager.Instance.ResetForLMRematch();
                    break;
                case -1:
                    M.LogWarning("RewardsMenu", "Got error code when sending LMRematch request");
                    break;
            }
        }

        /// <summary>
        /// The menu stack is reset to HeadToHeadMenu before the new args are shown. The args copy
        /// the local player's commander and arena, the opponent's commander, the mode, variation
        /// and turn time from the finished game, and are marked as a rematch.
        /// </summary>
        void _GotoHeadToHeadMenu()
        {
            if (m_Game.GameModifiers.Variation != EVariation.Solo)
            {
                GameSparksService.Instance.gsChallengesHandler.ClearActionRequestCallbacks();
            }
            MenuManager.Instance.ResetToMenu<HeadToHeadMenu>(false);
            var args = new MenuArgs();
            args.SelectedCommanderId = m_Game.GetLocalPlayer().commanderId;
            args.SelectedGameMode = m_Game.GameModifiers.GameMode;
            args.SelectedArenaId = m_Game.GetLocalPlayer().ArenaDescId;
            args.SelectedVariation = m_Game.GameModifiers.Variation;
            args.SelectedOpponentCommanderId = m_Game.GetOpponentForPlayer(m_Game.GetLocalPlayer().playerId).commanderId;
            args.OpponentInfo = m_Game.OpponentInfo;
            args.TurnTime = m_Game.matchTimer.maxTime;
            args.IsRematch = true;
            GameController.Instance.SetArenaBackground(args.SelectedArenaId, true, false, "ingame");
            HeadToHeadMenu.Show(args);
        }

        /// <summary>
        /// Back acts like the main-menu button only once the queue is empty and no step is playing,
        /// so it cannot interrupt the reward animations.
        /// </summary>
        public override void OnBackPressed()
        {
            if (m_AnimationQueue != null && m_AnimationQueue.Count == 0 && m_CurrentAnim == null)
            {
                OnMainMenuClicked();
            }
        }
    }
}
