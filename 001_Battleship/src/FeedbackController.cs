/*
 * Runs queued feedback items one at a time and fires callbacks registered for the runtime type of
 * each item as it ends. Items are added with Append and advanced by Update each frame. The current
 * item gets OnStart once, OnUpdate while it reports unfinished, then OnEnd; callbacks for its type
 * then run and the next item starts in the same call. When the last item ends the queue resets,
 * and the backing list is reused, so its slots are overwritten rather than cleared. A force-reset
 * request is applied only at the end of the next Update.
 */
using Battleship.Feedback;
using FENLEREN.Debugging;
using System;
using System.Collections.Generic;

namespace Battleship
{
    public class FeedbackController
    {
        /// <summary>
        /// Created lazily by Instance on first read.
        /// </summary>
        private static FeedbackController s_Instance;

        public static FeedbackController Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new FeedbackController();
                }

                return s_Instance;
            }
        }

        /// <summary>
        /// Persistent entries stay registered after they fire; non-persistent ones are dropped
        /// after their first invocation in InvokeCallbacks.
        /// </summary>
        public struct FeedbackCallback
        {
            public bool Persistent;
            public Action Callback;
        }

        /// <summary>
        /// Only indices below m_QueueLength are live; entries past it can be left over from an
        /// earlier run. m_CurrentIndex is -1 whenever nothing is playing.
        /// </summary>
        private List<IFeedback> m_Queue = new List<IFeedback>();
        private int m_CurrentIndex      = -1;
        private int m_QueueLength;

        private bool m_ForceReset;

        /// <summary>
        /// Keyed by the exact type passed in. InvokeCallbacks looks up GetType() of the finished
        /// item, so a key of a base type or of IFeedback never matches.
        /// </summary>
        private Dictionary<System.Type, List<FeedbackCallback>> m_CallbackList = new Dictionary<System.Type, List<FeedbackCallback>>();

        /// <summary>
        /// A delegate equal to one already listed (same target and method) is not added again. A
        /// warning is logged instead, and the existing entry keeps its Persistent flag.
        /// </summary>
        public void RegisterCallback(System.Type feedback, Action callback, bool persistent = false)
        {
            List<FeedbackCallback> cbList = null;
            if (!m_CallbackList.TryGetValue(feedback, out cbList) || cbList == null)
            {
                cbList = new List<FeedbackCallback>();
                var fbCb = new FeedbackCallback();
                fbCb.Persistent = persistent;
                fbCb.Callback = callback;
                cbList.Add(fbCb);
                m_CallbackList.Add(feedback, cbList);
            }
            else
            {
                if (cbList != null)
                {
                    bool exists = false;

                    foreach (var c in cbList)
                    {
                        if (c.Callback.Equals(callback))
                        {
                            exists = true;
                            M.LogWarningF("FeedbackController", "Callback already registed for {0}", feedback.Name);
                            break;
                        }
                    }

                    if (!exists)
                    {
                        var fbCb = new FeedbackCallback();
                        fbCb.Persistent = persistent;
                        fbCb.Callback = callback;
                        cbList.Add(fbCb);
                    }
                }
            }
        }

        /// <summary>
        /// Logs an error when the type has no list. When the callback is not found, fbCb keeps a
        /// null Callback and nothing is removed. Removal uses struct equality, so the first entry
        /// with that delegate and flag is removed.
        /// </summary>
        public void UnregisterCallback(System.Type feedback, Action callback)
        {
            List<FeedbackCallback> cbList = null;
            if (!m_CallbackList.TryGetValue(feedback, out cbList) || cbList == null)
            {
                M.LogErrorF("FeedbackController", "Entry {0} doesn't exist.", feedback.Name);
                return;
            }
            else
            {
                if (cbList != null)
                {
                    FeedbackCallback fbCb = new FeedbackCallback();

                    foreach (var c in cbList)
                    {
                        if (c.Callback.Equals(callback))
                        {
                            fbCb = c;
                            break;
                        }
                    }

                    if (fbCb.Callback != null)
                    {
                        cbList.Remove(fbCb);
                    }
                }
            }
        }

        /// <summary>
        /// Runs every callback for the type in registration order. Non-persistent ones are removed
        /// in a second pass, so the list is not changed while it is being iterated.
        /// </summary>
        private void InvokeCallbacks(System.Type feedback)
        {
            List<FeedbackCallback> cbList = null;
            m_CallbackList.TryGetValue(feedback, out cbList);
            if (cbList != null)
            {
                var list = new List<FeedbackCallback>();
                foreach (var c in cbList)
                {
                    c.Callback.Invoke();
                    if (!c.Persistent)
                    {
                        list.Add(c);
                    }
                }
                foreach (var c in list)
                {
                    cbList.Remove(c);
                }
            }
        }

        /// <summary>
        /// Also true before playback begins, because the index stays -1 until Start or Update
        /// starts the first item, even when items are already appended.
        /// </summary>
        public bool IsFinished()
        {
            return m_CurrentIndex < 0 || m_CurrentIndex >= m_QueueLength;
        }

        /// <summary>
        /// Keeps the list contents, and Append overwrites from slot 0 afterwards. For example,
        /// after a three-item run, two appends reuse slots 0 and 1, and slot 2 still holds the old
        /// item.
        /// </summary>
        public void Reset()
        {
            m_CurrentIndex = -1;
            m_QueueLength = 0;
        }

        /// <summary>
        /// Begins the first item at once instead of waiting for Update. It sets the index to 0
        /// whatever its current value.
        /// </summary>
        public void Start()
        {
            if (m_QueueLength > 0)
            {
                m_CurrentIndex = 0;
                m_Queue[m_CurrentIndex].OnStart();
            }
        }

        /// <summary>
        /// Writes into the next free slot and grows the list only when every existing slot is live.
        /// </summary>
        public void Append(IFeedback feedback)
        {
            if (m_QueueLength >= m_Queue.Count)
            {
                m_Queue.Add(feedback);
            }
            else
            {
                m_Queue[m_QueueLength] = feedback;
            }

            m_QueueLength++;
        }

        public void Update()
        {
            // Starts the first item automatically when items were appended without calling Start.
            if (m_CurrentIndex < 0 && m_QueueLength > 0)
            {
                m_CurrentIndex = 0;
                m_Queue[m_CurrentIndex].OnStart();
            }

            if (m_CurrentIndex >= 0 && m_CurrentIndex < m_QueueLength)
            {
                // An item that reports finished right after OnStart is ended in the same call
                // without any OnUpdate. When an item ends, the next item's OnStart runs now, but
                // its first finished check waits for the next Update.
                if (m_Queue[m_CurrentIndex].IsFinished())
                {
                    m_Queue[m_CurrentIndex].OnEnd();
                    InvokeCallbacks(m_Queue[m_CurrentIndex].GetType());
                    m_CurrentIndex++;
                    if (m_CurrentIndex < m_QueueLength)
                    {
                        m_Queue[m_CurrentIndex].OnStart();
                    }
                    else
                    {
                        Reset();
                    }
                }
                else
                {
                    m_Queue[m_CurrentIndex].OnUpdate();
                }
            }

            // Checked after the step above, so this frame's item transitions happen before the
            // reset.
            if (m_ForceReset)
            {
                _ForceReset();
            }
        }

        public void ForceResetFlag()
        {
            m_ForceReset = true;
        }

        private void _ForceReset()
        {
            m_ForceReset = false;

            // Calls OnEnd on every stored entry, including ones already ended and stale slots
            // beyond m_QueueLength.
            foreach (var item in m_Queue)
            {
                item.OnEnd();
            }

            Reset();
        }
    }
}
