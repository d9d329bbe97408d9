/*
 * Moves a GameObject in a straight line between two local positions over a set time, and reports
 * when it is done to whatever drives the feedback. OnStart starts a 0-to-1 tween: its update
 * callback places the object and its completion callback sets the flag that IsFinished returns.
 * OnEnd cancels a tween that is still running and, when ownership was handed over, destroys the
 * object.
 */
using FENLEREN.Utils;
using UnityEngine;

namespace Battleship
{
    // ==============================================================================================================================================================
    public class FeedbackFlyObject : Feedback.IFeedback
    {
        // The feedback object for moving the specified game object along the specified vector.
        private GameObject m_GameObject;
        private Vector2 m_From;
        private Vector2 m_To;
        private float m_Time;
        private LTDescr m_Tween;
        /// <summary>
        /// Set only by the tween's completion callback, so IsFinished stays false until the full
        /// time has run.
        /// </summary>
        private bool m_Finished;
        /// <summary>
        /// When true, OnEnd destroys the GameObject, so the caller must not keep using it after the
        /// feedback ends.
        /// </summary>
        private bool m_TransferGameObjectOwnership;

        // ==============================================================================================================================================================
        public FeedbackFlyObject(GameObject gameObject, Vector2 from, Vector2 to, float time, bool transferGameObjectOwnership = true)
        {
            m_GameObject = gameObject;
            m_From = from;
            m_To = to;
            m_Time = time;
            m_TransferGameObjectOwnership = transferGameObjectOwnership;
            m_Finished = false;
        }

        // ==============================================================================================================================================================
        public void OnStart()
        {
            // The handle is kept so OnEnd can cancel the tween; the object does not move at all
            // before OnStart runs.
            m_Tween = LeanTween.value(0f, 1f, m_Time).setOnUpdate(_UpdateAnim).setOnComplete(_AnimComplete);
        }

        // ==============================================================================================================================================================
        private void _UpdateAnim(float t)
        {
            // Linear interpolation with t from 0 to 1: from (0,0) to (100,50), t = 0.5 gives
            // (50,25). Assigning the Vector2 to localPosition sets z to 0.
            Vector2 value = m_From + (m_To - m_From) * t;
            m_GameObject.transform.localPosition = value;
        }

        // ==============================================================================================================================================================
        private void _AnimComplete()
        {
            m_Finished = true;
            // Clearing the handle tells OnEnd there is nothing left to cancel.
            m_Tween = null;
        }

        // ==============================================================================================================================================================
        public void OnUpdate()
        {
        }

        // ==============================================================================================================================================================
        public void OnEnd()
        {
            // A tween is still set here only when the feedback is ended before its motion
            // completed.
            if (m_Tween != null)
            {
                LeanTween.cancel(m_Tween.id);
            }

            m_Tween = null;

            // Only an owned object is destroyed; otherwise it stays where the last update put it.
            if (m_TransferGameObjectOwnership)
            { 
                GameObject.Destroy(m_GameObject);
            }
        }

        // ==============================================================================================================================================================
        public bool IsFinished()
        {
            return m_Finished;
        }
    }
}
