/*
 * Animates a text label from one position, scale and alpha to another over a set time, with an
 * option to start the motion later than the feedback. OnStart calls StartFlying unless manual
 * start was requested, in which case the caller must call StartFlying. The tween's update callback
 * interpolates all three values, and its completion callback sets the finished flag. OnEnd cancels
 * an unfinished tween and destroys the label when ownership was handed over.
 */
using TMPro;
using UnityEngine;

namespace Battleship
{
    // ==============================================================================================================================================================
    public class FeedbackRewardAppear : Feedback.IFeedback
    {
        private TextMeshProUGUI m_Label;
        private Vector2 m_PositionFrom;
        private Vector2 m_PositionTo;
        private Vector2 m_ScaleFrom;
        private Vector2 m_ScaleTo;
        private float m_AlphaFrom;
        private float m_AlphaTo;
        private float m_Time;
        private LTDescr m_Tween;
        private bool m_Finished;
        /// <summary>
        /// When true, OnEnd destroys the label's GameObject, so the caller must not use the label
        /// afterwards.
        /// </summary>
        private bool m_TransferGameObjectOwnership;
        /// <summary>
        /// When true, OnStart does nothing, and IsFinished stays false until StartFlying is called
        /// and its tween completes.
        /// </summary>
        private bool m_ManualStart;

        // ==============================================================================================================================================================
        public FeedbackRewardAppear(TextMeshProUGUI label, Vector2 positionFrom, Vector2 positionTo, Vector2 scaleFrom, Vector2 scaleTo, float alphaFrom, float alphaTo, float time, bool transferGameObjectOwnership = true, bool manualStart = false)
        {
            m_Label = label;
            m_PositionFrom = positionFrom;
            m_PositionTo = positionTo;
            m_ScaleFrom = scaleFrom;
            m_ScaleTo = scaleTo;
            m_AlphaFrom = alphaFrom;
            m_AlphaTo = alphaTo;
            m_Time = time;
            m_TransferGameObjectOwnership = transferGameObjectOwnership;
            m_Finished = false;
            m_ManualStart = manualStart;
        }

        public void StartFlying()
        {
            // The label is made active only when the motion starts, right after the tween is
            // created.
            m_Tween = LeanTween.value(0f, 1f, m_Time).setOnUpdate(_UpdateAnim).setOnComplete(_AnimComplete);
            m_Label.gameObject.SetActive(true);
        }

        // ==============================================================================================================================================================
        public void OnStart()
        {
            if (!m_ManualStart)
                StartFlying();
        }

        // ==============================================================================================================================================================
        private void _UpdateAnim(float t)
        {
            // OnEnd clears the label, so an update that arrives afterwards does nothing.
            if (m_Label == null)
                return;
            // All three values share the same t: alpha from 0 to 1 at t = 0.25 gives 0.25.
            // Assigning the Vector2 scale sets the z scale to 0.
            Vector2 pos = m_PositionFrom + (m_PositionTo - m_PositionFrom) * t;
            Vector2 scale = m_ScaleFrom + (m_ScaleTo - m_ScaleFrom) * t;
            float alpha = m_AlphaFrom + (m_AlphaTo - m_AlphaFrom) * t;
            m_Label.transform.localPosition = pos;
            m_Label.transform.localScale = scale;
            m_Label.alpha = alpha;
        }

        // ==============================================================================================================================================================
        private void _AnimComplete()
        {
            // Set only here, so a feedback whose motion never started never reports finished.
            m_Finished = true;
            m_Tween = null;
        }

        // ==============================================================================================================================================================
        public void OnUpdate()
        {
        }

        // ==============================================================================================================================================================
        public void OnEnd()
        {
            // A tween that is still set means the feedback ended before the motion completed.
            if (m_Tween != null)
            {
                LeanTween.cancel(m_Tween.id);
            }

            m_Tween = null;

            // The label is destroyed only when ownership was transferred; the reference is dropped
            // either way.
            if (m_TransferGameObjectOwnership && m_Label != null)
            {
                GameObject.Destroy(m_Label.gameObject);
            }
            m_Label = null;
        }

        // ==============================================================================================================================================================
        public bool IsFinished()
        {
            return m_Finished;
        }
    }
}
