/*
 * Raises a UI container toward the top of the screen and later restores it. On the first Lift,
 * KeyboardLift records the container's height and its offset from a centre object. A coroutine
 * then places the container each frame for three seconds, so that the centre object sits in the
 * middle of the free upper screen area. Drop stops the coroutine and puts the container back at
 * the recorded height.
 */
using System;
using System.Collections;
using JalvaNor.Penguin.App;
using UnityEngine;

namespace JalvaNor.Penguin.UI.Scripts
{
    public static class KeyboardUtil
    {
        private static float GetFreePercentage()
        {
            // Fixed fraction of the screen height that is treated as free.
            return 0.5f;
        }

        public class KeyboardLift
        {
            private readonly RectTransform container;
            private readonly RectTransform     centerObject;
            private bool                       initialized;
            private float                      originalHeight;
            private float                      centerOffset;

            public KeyboardLift(RectTransform container, RectTransform centerObject)
            {
                this.container    = container;
                this.centerObject = centerObject;
            }
            
            public static event Action OnLiftStart;
            public static event Action OnLiftComplete;
            
            private Coroutine moveRoutine;
            
            public void Lift()
            {
                Initialize();

                if (moveRoutine != null)
                {
                    AppController.Instance.CoroutineSlave.StopCoroutine(moveRoutine);
                }
                moveRoutine = AppController.Instance.CoroutineSlave.StartCoroutine(LiftRoutine());
            }

            private IEnumerator LiftRoutine()
            {
                OnLiftStart?.Invoke();
                
                bool loop  = true;
                float timer = 3f;
                while (loop)
                {
                    Vector3 pos = container.position;

                    float free = GetFreePercentage();
                    // Fractions outside (0.1, 0.9) leave the container where it is for that frame.
                    if (free < .9f && free > .1f)
                    {
                        // Middle of the free top part: with screen height 1000 and free 0.5, y =
                        // 1000 - 250 = 750; a null camera suits an overlay canvas.
                        RectTransformUtility.ScreenPointToWorldPointInRectangle(container.parent as RectTransform, new Vector2(Screen.width / 2f, Screen.height - (Screen.height * free / 2f)), null, out Vector3 newPos);
                        // Adding the recorded offset lands the centre object, not the container,
                        // on that point.
                        pos.y                                       = newPos.y + centerOffset;
                        container.position                          = pos;
                    }

                    yield return null;

                    // The body runs once before the timer check, then for about three seconds.
                    loop = (timer -= Time.deltaTime) > 0f;
                }
            }

            public void Drop()
            {
                if (!initialized)
                {
                    return;
                }

                if (moveRoutine != null)
                {
                    AppController.Instance.CoroutineSlave.StopCoroutine(moveRoutine);
                }
                
                Vector3 pos = container.position;
                pos.y              = originalHeight;
                container.position = pos;
                OnLiftComplete?.Invoke();
            }

            private void Initialize()
            {
                // Only the first Lift records positions, so Drop restores the height from before
                // that lift.
                if (initialized)
                {
                    return;
                }

                Vector3 centerPos = centerObject.position;
                originalHeight = container.position.y;
                centerOffset   = originalHeight - centerPos.y;
                initialized    = true;
            }
        }
    }
}
