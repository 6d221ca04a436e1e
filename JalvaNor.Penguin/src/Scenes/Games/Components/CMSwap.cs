/*
 * Base for components that toggle between two states, optionally behind an animation. Swap and
 * WaitForSwap both run the subclass's InternalSwap, either directly or at the animation's
 * midpoint. SwapComplete then raises OnSwap and drains the one-shot callbacks queued in
 * singleSwap.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.Events;

namespace JalvaNor.Penguin.Scenes.Games.Components
{
    public abstract class CMSwap : CMComponent
    {
        public SwapAnimation Animation = null;

        [Header("Events")] public CMGameObjectEvent OnSwap = new CMGameObjectEvent();

        /// <summary>
        /// One-shot callbacks: every pending one fires on the next SwapComplete, and the field is
        /// then cleared.
        /// </summary>
        private Action singleSwap = null;

        protected override void RequireComponentCheck() { }

        public abstract class SwapAnimation
        {
            public abstract void Animate(Transform target, Action onComplete, Action onSwap);
        }

        protected abstract void InternalSwap();

        public IEnumerator WaitForSwap()
        {
            if (Animation != null)
            {
                var complete = false;
                singleSwap += () => complete = true;
                Animation.Animate(transform, SwapComplete, InternalSwap);

                // The flag is set by the callback queued above when the animation's completion
                // reaches SwapComplete.
                yield return new WaitWhile((() => !complete));
            }
            else
            {
                // Without an animation the state flips at once, and SwapComplete is not called on
                // this path.
                InternalSwap();
                yield return null;
            }
        }

        public void Swap(Action onComplete)
        {
            singleSwap += onComplete;
            Swap();
        }

        [ContextMenu("Swap")]
        public void Swap()
        {
            if (Animation != null)
                Animation.Animate(transform, SwapComplete, InternalSwap);
            else
            {
                InternalSwap();
                // Deferred by a minimal delay, so OnSwap and the callbacks run after Swap returns
                // rather than inside it.
                Invoke(nameof(SwapComplete), float.Epsilon);
            }
        }

        private void SwapComplete()
        {
            OnSwap.Invoke(gameObject);
            singleSwap?.Invoke();
            singleSwap = null;
        }
    }
}
