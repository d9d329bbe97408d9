/*
 * Queued pause that finishes once accumulated frame time reaches the timeout. OnStart resets the
 * timer so an instance can be reused. A timeout of zero or less finishes without any OnUpdate.
 */
using Battleship.Feedback;
using UnityEngine;

namespace Battleship
{
    public class FeedbackWait : IFeedback
    {
        private float m_Timeout;
        private float m_Timer;

        public FeedbackWait ( float seconds ) {
            m_Timeout = seconds;
        }

        public void OnStart (){
            m_Timer = 0;
        }

        public void OnUpdate (){

            if ( m_Timer < m_Timeout ){
                m_Timer += Time.deltaTime;
            }
        }

        public void OnEnd (){}

        public bool IsFinished () {
            return m_Timer >= m_Timeout;
        }
    }
}
