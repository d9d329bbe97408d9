/*
 * Pulses an image by tweening its scale up to a factor and back to one, each over the given time,
 * so a pulse lasts twice that time. IsFinished turns true only after the scale-down completes, and
 * OnEnd cancels whichever leg is running.
 */
using Battleship.Feedback;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship
{
    public class FeedbackPulseImage : IFeedback
    {
        public delegate void Callback();

        Image m_Image;
        LTDescr m_Tween;
        float m_Time;
        float m_Scale;
        bool m_Finished;

        public FeedbackPulseImage(Image image, float time, float scale)
        {
            m_Image = image;
            m_Time = time;
            m_Scale = scale;
        }

        public void OnStart()
        {
            m_Finished = false;

            // First leg: scales up to m_Scale. Its completion chains the return leg.
            m_Tween = LeanTween.scale(m_Image.rectTransform, Vector2.one * m_Scale, m_Time).setOnComplete(_ScaleUpComplete);
        }

        void _ScaleUpComplete()
        {
            m_Tween = null;
            // Replaces the tween reference with the scale-down leg, so OnEnd cancels the leg that
            // is actually running.
            m_Tween = LeanTween.scale(m_Image.rectTransform, Vector2.one, m_Time).setOnComplete(_ScaleDownComplete);
        }

        void _ScaleDownComplete()
        {
            m_Tween = null;
            // Set only after the second leg, so a pulse of time 0.35 reports finished after about
            // 0.7 s.
            m_Finished = true;
        }

        public void OnEnd()
        {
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
