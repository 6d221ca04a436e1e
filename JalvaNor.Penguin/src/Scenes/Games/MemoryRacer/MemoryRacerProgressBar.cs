/*
 * Drives the racer game's HUD: a bar whose fill is the RectTransform's anchorMax.x, and a row of
 * hit-point icons tinted active or inactive. Progress can be set instantly or eased over about one
 * second by a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using JalvaNor.Penguin.UI.Animation;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.Games.MemoryRacer {
    public class MemoryRacerProgressBar : MonoBehaviour {
        [SerializeField] UiItem uiItem;
        [SerializeField] RectTransform progressBar;
        [SerializeField] List<Image> hitPoints;
        [SerializeField] Color activeColor = Color.red, inactiveColor = Color.blue;

        Coroutine progressRoutine;

        public void SetInstantVisibility(bool visible) {
            uiItem.SetInstantVisibility(visible);
        }

        public void SetVisibility(bool visible) {
            uiItem.SetInstantVisibility(visible);
        }

        /// <summary>
        /// Progress is clamped to 0..1 first, and an animated call stops any running ease so that
        /// only one coroutine writes anchorMax.
        /// </summary>
        public void SetProgress(float progress, bool animated) {
            progress = Mathf.Clamp01(progress);
            if (animated) {
                if (progressRoutine != null) {
                    StopCoroutine(progressRoutine);
                }

                progressRoutine = StartCoroutine(SetProgressRoutine(progress));
            }
            else {
                progressBar.anchorMax = new Vector2(progress, 1f);
            }
        }

        IEnumerator SetProgressRoutine(float targetProgress) {
            var startProgress = progressBar.anchorMax.x;
            // The loop variable grows by frame time, so the ease lasts about one second; going
            // from 0.2 to 0.6, the fill is about 0.4 half a second in.
            for (var progress = 0f; progress <= 1f; progress += Time.deltaTime) {
                progressBar.anchorMax = new Vector2(Mathf.Lerp(startProgress, targetProgress, progress), 1f);
                yield return null;
            }

            progressRoutine = null;
        }

        /// <summary>
        /// Icons with an index below hp take activeColor: with three icons and hp 2, the first two
        /// are active and the third inactive.
        /// </summary>
        public void SetHitpoints(int hp) {
            for (var i = 0; i < hitPoints.Count; i++) {
                hitPoints[i].color = i < hp ? activeColor : inactiveColor;
            }
        }
    }
}
