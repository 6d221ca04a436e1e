using System;
using System.Collections;
using System.Collections.Generic;
using JalvaNor.Penguin.Util;
using UnityEngine;

namespace JalvaNor.Penguin.Utils
{
    /// <summary>
    /// Runs work handed in from any thread on the engine's main thread, in the Update of the next
    /// frame, in the order it was handed in. AppController.Initialize creates the one instance
    /// through InitUnityThread; work handed in before that waits until the instance exists.
    /// </summary>
    public class UnityThread : MonoBehaviour
    {
        private const string TAG = "UnityThread";

        private static UnityThread instance;

        private static readonly object queueLock = new object();

        /// <summary>
        /// Filled from any thread; swapped with the run list under the lock, so actions queued
        /// while a frame runs its actions wait for the next frame.
        /// </summary>
        private static List<Action> queuedActions = new List<Action>();

        private static List<Action> runningActions = new List<Action>();

        /// <summary>
        /// Creates the object that runs the queued work. Must run on the main thread;
        /// calling it again while the object exists does nothing.
        /// </summary>
        public static void InitUnityThread()
        {
            if (instance != null)
            {
                return;
            }

            GameObject unityThreadGo = new GameObject("UnityThread");
            // Kept across scene loads, like the coroutine slave.
            DontDestroyOnLoad(unityThreadGo);
            instance = unityThreadGo.AddComponent<UnityThread>();
        }

        /// <summary>
        /// Runs the action on the main thread during the next frame's Update.
        /// </summary>
        public static void ExecuteInUpdate(Action action)
        {
            if (action == null)
            {
                PLog.Warning(TAG, "No action to execute.", "ExecuteInUpdate");
                return;
            }

            lock (queueLock)
            {
                queuedActions.Add(action);
            }
        }

        /// <summary>
        /// Starts the coroutine on the UnityThread object during the next frame's Update. The
        /// coroutine ends with the object, not with the caller.
        /// </summary>
        public static void ExecuteCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                PLog.Warning(TAG, "No coroutine to execute.", "ExecuteCoroutine");
                return;
            }

            ExecuteInUpdate(() => instance.StartCoroutine(routine));
        }

        private void Awake()
        {
            if (instance == null)
            {
                instance = this;
            }
        }

        private void Update()
        {
            lock (queueLock)
            {
                if (queuedActions.Count == 0)
                {
                    return;
                }

                var swap = runningActions;
                runningActions = queuedActions;
                queuedActions = swap;
            }

            // One failing action is logged and does not stop the ones after it.
            foreach (var action in runningActions)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    PLog.Exception(TAG, "Queued action failed", e, "Update");
                }
            }
            runningActions.Clear();
        }

        /// <summary>
        /// Work still queued dies with the object, as its coroutines do.
        /// </summary>
        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
                lock (queueLock)
                {
                    queuedActions.Clear();
                }
            }
        }
    }

    public static class UnityThreadExtensions
    {
        /// <summary>
        /// Runs the action on the main thread during the next frame's Update; see
        /// UnityThread.ExecuteInUpdate.
        /// </summary>
        public static void ExecuteInUpdate(this Action action)
        {
            UnityThread.ExecuteInUpdate(action);
        }
    }
}
