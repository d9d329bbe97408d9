/*
 * Fades a CanvasGroup's alpha between two values over a set time, as a feedback step. OnStart
 * starts a 0–1 tween, each update interpolates the alpha, completion marks it finished, and OnEnd
 * cancels the tween if it is still running.
 */
using Battleship.Feedback;
using UnityEngine;

namespace Battleship
{
    public class FeedbackFadeCanvasGroup : IFeedback
    {
        public delegate void Callback();

        CanvasGroup m_Group;
        LTDescr m_Tween;
        float m_Time;
        float m_From;
        float m_To;
        bool m_Finished;

        public FeedbackFadeCanvasGroup(CanvasGroup group, float from, float to, float time)
        {
            m_Group = group;
            m_Time = time;
            m_From = from;
            m_To = to;
        }

        public void OnStart()
        {
            // Reset on every start, so one instance can be started again.
            m_Finished = false;
            m_Tween = LeanTween.value(0f, 1f, m_Time).setOnUpdate(_AnimUpdate).setOnComplete(_AnimComplete);
        }

        void _AnimUpdate(float t)
        {
            // Linear interpolation: fading from 1 to 0 gives alpha 0.75 at t = 0.25.
            m_Group.alpha = m_From + (m_To - m_From) * t;
        }

        void _AnimComplete()
        {
            m_Tween = null;
            m_Finished = true;
        }

        public void OnEnd()
        {
            // Cancels only a tween that is still running; _AnimComplete has already cleared the
            // reference for a finished one.
            if (m_Tween != null)
            {
                LeanTween.cancel(m_Tween.id);
            }
            m_Tween = null;
        }

        public void OnUpdate()
        {

        }

        public bool IsFinished()
        {
            return m_Finished;
        }
    }
}
