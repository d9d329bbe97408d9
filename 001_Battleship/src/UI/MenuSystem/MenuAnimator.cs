/*
 * Animates menu screens in and out by moving their content rect and fading their canvas group.
 * NewTransition builds a transition from the requested animation type and puts it in a queue. The
 * owner must call Update every frame. Each Update either advances the one current transition or,
 * when there is none, dequeues the next and starts it, so transitions play strictly one after
 * another. Both menus are made non-interactable while a transition plays, and only the last
 * transition in the queue turns interaction back on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Battleship.UI.MenuSystem
{
    /// <summary>
    /// Holds the transition queue and the single transition currently playing; it does nothing
    /// until its Update is called.
    /// </summary>
    public class MenuAnimator
    {
        //===================== ENUMS =====================//

        public enum ETransition
        {
            Show,
            Hide
        }

        public enum EAnimation
        {
            /// <summary>
            /// NoOverride and None have no matching case in NewTransition, so asking for either one
            /// creates no animation.
            /// </summary>
            NoOverride = -1,
            None,
            Fade,
            Slide,
            SlideAndFade
        }

        //===================== STRUCTS =====================//

        public struct TransitionParams
        {
            /// <summary>
            /// Origin is the menu being left and destination the menu being entered; which of the
            /// two a subclass animates depends on transitionType.
            /// </summary>
            public Menu origin;
            public Menu destination;
            public EAnimation animationType;
            public ETransition transitionType;
            /// <summary>
            /// Length in seconds; Update divides deltaTime by it, so it sets how many frames the
            /// animation lasts.
            /// </summary>
            public float duration;
            /// <summary>
            /// Optional; only SlideAndFadeTransition reads it, and it is passed the progress value,
            /// which runs from 0 up to about 1.
            /// </summary>
            public AnimationCurve animationCurve;

            public TransitionParams(Menu originMenu, Menu destinationMenu, ETransition transition, EAnimation animationType, float duration, AnimationCurve animationCurve = null)
            {
                origin = originMenu;
                destination = destinationMenu;
                transitionType = transition;
                this.animationType = animationType;
                this.duration = duration;
                this.animationCurve = animationCurve;
            }
        }

        //===================== ABSTRACT CLASSES =====================//

        public abstract class MenuTransition
        {
            protected Menu m_OriginScreen;
            protected Menu m_TargetScreen;
            protected TransitionParams m_TransitionParams;
            /// <summary>
            /// Fraction of the animation done, built up by Update; it can go past 1.0 on the last
            /// step.
            /// </summary>
            protected float m_Progress;
            protected bool m_Playing;
            protected Action m_StartCallback;
            protected Action m_EndCallback;
            /// <summary>
            /// Set by Update in subclasses; the animator reads it to decide when to call Finish.
            /// </summary>
            protected bool m_IsFinished;
            private int startFrameBuffer = 0;

            /// <summary>
            /// Runs from the base constructor before the subclass constructor body, so it may only
            /// use fields set by field initializers.
            /// </summary>
            protected abstract void Init();
            public abstract void Update(float deltaTime);
            public bool IsPlaying { get { return m_Playing; } }
            public bool IsFinished { get { return m_IsFinished; } }

            public Menu Target { get { return m_TargetScreen; } }
            public Menu Origin { get { return m_OriginScreen; } }

            /// <summary>
            /// With autoPlay true the transition starts as soon as it is built, which runs the
            /// start callback at once, even if it waits in the queue behind other transitions.
            /// </summary>
            public MenuTransition(TransitionParams transitionParameters, Action onStartCallback = null, Action onEndCallback = null, bool autoPlay = true)
            {
                m_TargetScreen = transitionParameters.destination;
                m_OriginScreen = transitionParameters.origin;
                m_TransitionParams = transitionParameters;
                m_Progress = 0.0f;

                m_Playing = false;
                m_IsFinished = false;

                m_StartCallback = onStartCallback;
                m_EndCallback = onEndCallback;

                Init();
                
                if (autoPlay)
                    TransitionStarted();
            }

            public void Start()
            {
                TransitionStarted();
            }

            /// <summary>
            /// When setInteractable is false, both menus stay non-interactable after the transition
            /// ends.
            /// </summary>
            public void Finish(bool setInteractable)
            {
                TransitionFinished(setInteractable);
            }

            public virtual float GetProgress()
            {
                return m_Progress;
            }

            /// <summary>
            /// Turns off interaction on both menus before the start callback runs, so input is
            /// blocked for the whole animation.
            /// </summary>
            protected void TransitionStarted()
            {
                m_Playing = true;
                if (m_OriginScreen.canvasGroup != null)
                    m_OriginScreen.canvasGroup.interactable = false;

                if (m_TargetScreen.canvasGroup != null)
                    m_TargetScreen.canvasGroup.interactable = false;

                if (m_StartCallback != null)
                    m_StartCallback();
            }

            /// <summary>
            /// The end callback runs before interaction is turned back on and before m_Playing is
            /// cleared.
            /// </summary>
            protected void TransitionFinished(bool setInteractable)
            {
                if (m_EndCallback != null)
                    m_EndCallback();

                if (setInteractable)
                {
                    if (m_OriginScreen.canvasGroup != null)
                        m_OriginScreen.canvasGroup.interactable = true;

                    if (m_TargetScreen.canvasGroup != null)
                        m_TargetScreen.canvasGroup.interactable = true;
                }

                m_Playing = false;
            }

            /// <summary>
            /// Straight linear blend, for example LerpValue(1, 0, 0.25) gives 0.75; lerp is not
            /// clamped, so values above 1 go past endValue.
            /// </summary>
            protected float LerpValue(float initialValue, float endValue, float lerp)
            {
                return endValue * lerp + initialValue * (1.0f - lerp);
            }

            /// <summary>
            /// Waits until the target menu reports it is ready to show; until then Update is
            /// skipped and progress stays where it is.
            /// </summary>
            public bool CanAnimate()
            {
                if (m_TargetScreen.isReadyToShow)
                {
                    if (startFrameBuffer == 0)
                        return true;
                    else
                    {
                        startFrameBuffer--;
                        return false;
                    }
                }
                else
                    return false;
            }
        }

        //===================== SUBCLASSES =====================//

        public class FadeTransition : MenuTransition
        {
            private float m_StartFade;
            private float m_EndFade;

            public FadeTransition(TransitionParams p, Action startCb = null, Action endCb = null, bool autoPlay = true) : base(p, startCb, endCb, autoPlay)
            {
                m_Progress = 0.0f;
            }

            /// <summary>
            /// Puts the target content back at its resting position so that only the alpha changes.
            /// </summary>
            protected override void Init()
            {
                if (m_TargetScreen.contentRectTransform != null)
                    m_TargetScreen.contentRectTransform.anchoredPosition = Vector2.zero;
                if (m_TransitionParams.transitionType == ETransition.Show)
                {
                    m_StartFade = 0.0f;
                    m_EndFade = 1.0f;
                    m_TargetScreen.canvasGroup.alpha = 0.0f;
                }
                else if (m_TransitionParams.transitionType == ETransition.Hide)
                {
                    m_StartFade = 1.0f;
                    m_EndFade = 0.0f;
                    m_TargetScreen.canvasGroup.alpha = 1.0f;
                }
            }

            public override void Update(float deltaTime)
            {
                if (m_Playing)
                {
                    // With a duration of 0.5 and a deltaTime of 0.1, progress rises by 0.2 each
                    // frame and the transition finishes on the fifth frame.
                    float incProgress = deltaTime / m_TransitionParams.duration;
                    m_Progress += incProgress;

                    bool finished = (m_Progress >= 1.0f);

                    float alpha = LerpValue(m_StartFade, m_EndFade, m_Progress);

                    if (m_TransitionParams.transitionType == ETransition.Show)
                    {
                        // On the last frame the exact end alpha is written, because the lerp
                        // result may have gone past it.
                        m_TargetScreen.canvasGroup.alpha = finished ? m_EndFade : alpha;
                    }

                    else if (m_TransitionParams.transitionType == ETransition.Hide)
                    {
                        // For Hide the origin menu's alpha is animated, not the target's.
                        m_OriginScreen.canvasGroup.alpha = finished ? m_EndFade : alpha;
                    }

                    m_IsFinished = finished;
                }
            }
        }

        /// <summary>
        /// Slides content horizontally across the full screen width without touching alpha.
        /// </summary>
        public class SlideTransition : MenuTransition
        {
            private Vector2 m_StartPosition;
            private Vector2 m_EndPosition;

            public SlideTransition(TransitionParams transitionParameters, Action onStartCallback = null, Action onEndCallback = null, bool autoPlay = true) : base(transitionParameters, onStartCallback, onEndCallback, autoPlay)
            {

            }

            public override void Update(float deltaTime)
            {
                if (m_Playing)
                {
                    float incProgress = deltaTime / m_TransitionParams.duration;
                    m_Progress += incProgress;

                    bool finished = (m_Progress >= 1.0f);

                    // Progress can go past 1 on the last frame, but Vector2.Lerp clamps its t, and
                    // the finished branch writes the exact end position anyway.
                    Vector2 newPosition = Vector2.Lerp(m_StartPosition, m_EndPosition, m_Progress);

                    if (m_TransitionParams.transitionType == ETransition.Show)
                    {
                        m_TargetScreen.contentRectTransform.anchoredPosition = finished ? m_EndPosition : newPosition;
                    }

                    else if (m_TransitionParams.transitionType == ETransition.Hide)
                    {
                        m_OriginScreen.contentRectTransform.anchoredPosition = finished ? m_EndPosition : newPosition;
                    }

                    m_IsFinished = finished;
                }
            }

            protected override void Init()
            {
                if (m_TransitionParams.transitionType == ETransition.Show)
                {
                    // Show begins one full screen width to the right, for example 1920 pixels on a
                    // 1920-wide screen, and slides to zero.
                    m_StartPosition = (Vector2.right) * (float)Screen.width;
                    m_EndPosition = Vector2.zero;
                    m_TargetScreen.contentRectTransform.anchoredPosition = m_StartPosition;
                }
                else if (m_TransitionParams.transitionType == ETransition.Hide)
                {
                    m_StartPosition = Vector2.zero;
                    m_EndPosition = (Vector2.right) * (float)Screen.width;
                    m_OriginScreen.contentRectTransform.anchoredPosition = m_StartPosition;
                }
            }
        }

        /// <summary>
        /// Combines a short slide with a fade, either driven linearly by progress or shaped by the
        /// optional animation curve.
        /// </summary>
        public class SlideAndFadeTransition : MenuTransition
        {
            private float m_FadeModifier;
            private float m_FadeDelay;
            private float m_FadeStart;
            private float m_FadeEnd;

            private Vector2 m_StartPosition;
            private Vector2 m_EndPosition;
            
            /// <summary>
            /// Fraction of the screen width the content travels; 0.15 on a 1920-wide screen gives
            /// 288 pixels. This field initializer runs before the base constructor calls Init, so
            /// Init already sees the value.
            /// </summary>
            private float m_TranslationOffset = 0.15f;

            /// <summary>
            /// This constructor defaults autoPlay to false, but NewTransition always passes its own
            /// autoPlay value, which defaults to true.
            /// </summary>
            public SlideAndFadeTransition(TransitionParams transitionParameters, Action onStartCallback = null, Action onEndCallback = null, bool autoPlay = false) : base(transitionParameters, onStartCallback, onEndCallback, autoPlay)
            {
                // These values are set after Init has run; with modifier 1 and delay 0 the fade
                // follows progress exactly.
                m_FadeModifier = 1.0f;
                m_FadeDelay = 0.0f;
            }

            public override void Update(float deltaTime)
            {
                if (m_Playing)
                {
                    // Hide runs at half the duration: with a duration of 1.0 and a deltaTime of
                    // 0.1, progress rises by 0.2 per frame and finishes in 0.5 seconds.
                    float incProgress = deltaTime / (m_TransitionParams.duration * (m_TransitionParams.transitionType == ETransition.Hide ? 0.5f : 1.0f));
                    m_Progress += incProgress;

                    bool finished = (m_Progress >= 1.0f);

                    Vector2 newPosition = Vector2.zero;
                    float newFade = 0.0f;

                    if (m_TransitionParams.animationCurve != null)
                    {
                        float curvePosition = m_TransitionParams.animationCurve.Evaluate(m_Progress);
                        newPosition = Vector2.Lerp(m_StartPosition, m_EndPosition, curvePosition);
                        // The curve output drives both the slide and the fade; negative values are
                        // clamped to 0 for the fade only, while the slide may overshoot.
                        newFade = LerpValue(m_FadeStart, m_FadeEnd, curvePosition >= 0.0f ? curvePosition : 0.0f);
                    }
                    else
                    {
                        // A positive delay keeps fadeProgress below 0 at first, where it is
                        // clamped to 0, and a modifier above 1 makes the fade slower than the
                        // slide.
                        float fadeProgress = (m_Progress - m_FadeDelay) / m_FadeModifier;
                        newPosition = Vector2.Lerp(m_StartPosition, m_EndPosition, m_Progress);
                        newFade = LerpValue(m_FadeStart, m_FadeEnd, fadeProgress >= 0.0f ? fadeProgress : 0.0f);
                    }

                    if (m_TransitionParams.transitionType == ETransition.Show)
                    {
                        // Nothing is written when the menu or its canvas group is missing, but
                        // progress and the finished flag still advance.
                        if (m_TargetScreen != null && m_TargetScreen.canvasGroup != null)
                        {
                            m_TargetScreen.canvasGroup.alpha = finished ? m_FadeEnd : newFade;
                            m_TargetScreen.contentRectTransform.anchoredPosition = finished ? m_EndPosition : newPosition;
                        }
                    }

                    else if (m_TransitionParams.transitionType == ETransition.Hide)
                    {
                        if (m_OriginScreen != null && m_OriginScreen.canvasGroup != null)
                        {
                            m_OriginScreen.canvasGroup.alpha = finished ? m_FadeEnd : newFade;
                            m_OriginScreen.contentRectTransform.anchoredPosition = finished ? m_EndPosition : newPosition;
                        }
                    }

                    m_IsFinished = finished;
                }
            }

            protected override void Init()
            {
                if (m_TransitionParams.transitionType == ETransition.Show)
                {
                    m_FadeStart = 0.0f; m_FadeEnd = 1.0f;
                    // Show starts partly to the right and fully transparent, and moves to zero
                    // while fading in.
                    m_StartPosition = (Vector2.right) * (float)Screen.width * m_TranslationOffset;
                    m_EndPosition = Vector2.zero;
                    m_TargetScreen.contentRectTransform.anchoredPosition = m_StartPosition;
                    m_TargetScreen.canvasGroup.alpha = m_FadeStart;
                }
                else if (m_TransitionParams.transitionType == ETransition.Hide)
                {
                    m_FadeStart = 1.0f; m_FadeEnd = 0.0f;
                    m_StartPosition = Vector2.zero;
                    m_EndPosition = (Vector2.right) * (float)Screen.width * m_TranslationOffset;
                    m_OriginScreen.contentRectTransform.anchoredPosition = m_StartPosition;
                    m_OriginScreen.canvasGroup.alpha = m_FadeStart;
                }
            }
        }

        //===================== PROPERTIES AND FIELDS =====================//

        private Queue<MenuTransition> m_Transitions;
        /// <summary>
        /// At most one transition plays at a time; it is null between transitions.
        /// </summary>
        private MenuTransition m_CurrentTransition;

        /// <summary>
        /// Stays true while anything is queued or playing, including the frame after the last
        /// transition finishes and before the queue is checked again.
        /// </summary>
        public bool IsPlaying { get { return (m_Transitions.Count > 0 || m_CurrentTransition != null); } }

        //===================== PUBLIC METHODS =====================//

        public MenuAnimator()
        {
            m_Transitions = new Queue<MenuTransition>();
        }

        /// <summary>
        /// The new transition is only queued; it animates when Update reaches it.
        /// </summary>
        public MenuTransition NewTransition(TransitionParams p, Action startCb = null, Action endCb = null, bool autoPlay = true)
        {
            MenuTransition transition = null;

            switch (p.animationType)
            {
                case EAnimation.Fade:
                    transition = new FadeTransition(p, startCb, endCb, autoPlay);
                    break;

                case EAnimation.Slide:
                    transition = new SlideTransition(p, startCb, endCb, autoPlay);
                    break;

                case EAnimation.SlideAndFade:
                    transition = new SlideAndFadeTransition(p, startCb, endCb, autoPlay);
                    break;
            }

            // When no transition is made, both callbacks run at once so that callers waiting on
            // them still continue, and null is returned.
            if (transition != null)
            {
                RegisterTransition(transition);
            }
            else
            {
                FENLEREN.Debugging.M.LogWarning("UI.MenuAnimator", "No menu transition was created, double check implementation or menu animation types.");
                if (startCb != null)
                    startCb();
                if (endCb != null)
                    endCb();
            }

            return transition;
        }

        /// <summary>
        /// Queued transitions play in the order they are registered.
        /// </summary>
        public void RegisterTransition(MenuTransition newTransition)
        {
            m_Transitions.Enqueue(newTransition);
        }

        public void RegisterTransitions(MenuTransition[] newTransitions)
        {
            for (int i = 0; i < newTransitions.Length; ++i)
            {
                m_Transitions.Enqueue(newTransitions[i]);
            }
        }

        //===================== INTERNAL METHODS =====================//

        internal void Update(float deltaTime)
        {
            // Each call does one of two things, either advancing the current transition or taking
            // the next one from the queue, so a dequeued transition first moves on the following
            // call.
            if (m_CurrentTransition != null)
            {
                // A current transition that is not playing is left as it is and blocks the queue.
                if (m_CurrentTransition.IsPlaying)
                {
                    if (m_CurrentTransition.CanAnimate())
                    {
                        // Large frame gaps are replaced by one fixed step, so a hitch does not
                        // make the animation jump: if fixedDeltaTime is 0.02, any deltaTime above
                        // 0.1 becomes 0.02.
                        m_CurrentTransition.Update(deltaTime > Time.fixedDeltaTime * 5.0f ? Time.fixedDeltaTime : deltaTime);
                    }
                    // The finished check runs even when CanAnimate skipped this frame.
                    if (m_CurrentTransition.IsFinished)
                    {
                        // Interaction comes back only when nothing else is queued, so the menus
                        // stay locked through a chain of transitions.
                        m_CurrentTransition.Finish(m_Transitions.Count == 0);
                        m_CurrentTransition = null;
                    }
                }
            }
            else if (m_Transitions.Count > 0)
            {
                m_CurrentTransition = m_Transitions.Dequeue();
                // Transitions created with autoPlay already count as playing, so Start runs only
                // for those built with autoPlay false, and their start callback fires here.
                if (!m_CurrentTransition.IsPlaying)
                    m_CurrentTransition.Start();
            }
        }
    }
}
