/*
 * Runs feedback items one after another, each starting only after the previous one reports
 * finished. Items are added before OnStart, which starts the first one. Each OnUpdate either
 * updates the current item or, if it has finished, ends it and starts the next. OnEnd ends
 * whatever remains and empties the queue.
 */
using System.Collections.Generic;

namespace Battleship
{
    // ==============================================================================================================================================================
    public class FeedbackQueue : Feedback.IFeedback
    {
        // Queues the specified feedback objects for serial execution.
        private int m_QueueLength = 0;
        /// <summary>
        /// m_QueueLength mirrors this list's count and is updated on every Add.
        /// </summary>
        private List<Feedback.IFeedback> m_Queue = new List<Feedback.IFeedback>();
        /// <summary>
        /// -1 means not started; a value equal to the length means every item has ended.
        /// </summary>
        private int m_QueueIndex = -1;

        // ==============================================================================================================================================================
        public FeedbackQueue()
        {
        }

        // ==============================================================================================================================================================
        public void Add(Feedback.IFeedback feedback)
        {
            m_Queue.Add(feedback);
            m_QueueLength = m_Queue.Count;
        }

        // ==============================================================================================================================================================
        public void Reset()
        {
            m_QueueLength = 0;
            m_QueueIndex = -1;
            m_Queue.Clear();
        }

        // ==============================================================================================================================================================
        public virtual bool IsFinished()
        {
            // A queue that was never started reports finished, and so does an empty one, whose
            // OnStart leaves the index at -1.
            return m_QueueIndex == -1 || m_QueueIndex == m_QueueLength;
        }

        // ==============================================================================================================================================================
        public virtual void OnStart()
        {
            if (m_QueueLength > 0)
            {
                // we begin at the beginning...
                m_QueueIndex = 0;
                m_Queue[m_QueueIndex].OnStart();
            }
        }

        // ==============================================================================================================================================================
        public virtual void OnEnd()
        {
            // Starting at the current index ends the running item and also calls OnEnd on items
            // that never started; items before it were already ended in OnUpdate.
            if (m_QueueIndex >= 0)
            {
                // we might have been fired early, so we need to end all remaining feedbacks.
                for (var index = m_QueueIndex; index < m_QueueLength; ++index)
                {
                    m_Queue[index].OnEnd();
                }
            }

            // Reset empties the list, so the queue must be refilled before it can run again.
            Reset();
        }
        
        // ==============================================================================================================================================================
        public virtual void OnUpdate()
        {
            // do the business...
            if (m_QueueIndex >= 0 && m_QueueIndex < m_QueueLength)
            {
                // One transition per call: the next item starts in this tick but gets its first
                // OnUpdate in the next.
                if (m_Queue[m_QueueIndex].IsFinished())
                {
                    m_Queue[m_QueueIndex].OnEnd();
                    m_QueueIndex++;

                    if (m_QueueIndex < m_QueueLength)
                    {
                        m_Queue[m_QueueIndex].OnStart();
                    }
                }
                else
                {
                    m_Queue[m_QueueIndex].OnUpdate();
                }
            }
        }
    }
}
