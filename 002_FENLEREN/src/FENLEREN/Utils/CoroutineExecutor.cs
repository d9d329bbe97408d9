using System;
using System.Collections;
using UnityEngine;

namespace FENLEREN.Utils
{
    /// <summary>
    /// Runs coroutines for code that has no MonoBehaviour of its own, or that must outlive the
    /// object that started them.
    /// </summary>
    public class CoroutineExecutor : Singleton<CoroutineExecutor>
    {
        public Coroutine StartRoutine(IEnumerator routine)
        {
            return StartCoroutine(routine);
        }

        /// <summary>
        /// Calls the action after delay seconds. When an owner is given and has been destroyed by
        /// then, the action is skipped.
        /// </summary>
        public Coroutine DelayedExecute(Action action, float delay, UnityEngine.Object owner = null)
        {
            return StartCoroutine(_DelayedExecuteRoutine(action, delay, owner, !ReferenceEquals(owner, null)));
        }

        /// <summary>
        /// Stops every coroutine running on the executor, pending DelayedExecute calls included.
        /// </summary>
        public void GlobalStopAllCoroutines()
        {
            StopAllCoroutines();
        }

        private IEnumerator _DelayedExecuteRoutine(Action action, float delay, UnityEngine.Object owner, bool hasOwner)
        {
            yield return new WaitForSeconds(delay);

            if (hasOwner && owner == null)
                yield break;

            action();
        }
    }
}
