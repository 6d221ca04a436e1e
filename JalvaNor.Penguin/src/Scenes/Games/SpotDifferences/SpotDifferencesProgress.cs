/*
 * Row of progress slots for the spot-the-differences game. Setup creates one empty slot per
 * expected item, and SetProgress puts a popped-in check mark in each slot below the count and pops
 * out and destroys the marks at or above it. IncreaseProgress adds one to the stored count and
 * applies it.
 */
using JalvaNor.Penguin.Scenes.Games.Helpers;
using JalvaNor.Penguin.UI.Animation;
using DG.Tweening;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Games.SpotDifferences
{
    public class SpotDifferencesProgress : MonoBehaviour
    {
        [SerializeField] private UiItem ui;
        [SerializeField] private RectTransform container;
        [SerializeField] private GameObject emptyPrefab, checkPrefab;

        /// <summary>
        /// Number of filled slots, stored so IncreaseProgress can step on from the last value.
        /// </summary>
        private int currentProgress = 0;

        private void Start()
        {
            ui.SetInstantVisibility(false);
        }

        public void Setup(int maxAmount)
        {
            currentProgress = 0;
            ClearChildren(container);
            for (int i = 0; i < maxAmount; i++)
            {
                Instantiate(emptyPrefab, container, false);
            }
        }

        /// <summary>
        /// Example with five slots: SetProgress(3) gives slots 0 to 2 a check if they have none and
        /// removes any mark from slots 3 and 4, so lowering progress works as well.
        /// </summary>
        public void SetProgress(int progress)
        {
            currentProgress = progress;
            for (int i = 0; i < container.childCount; i++)
            {
                Transform t = container.GetChild(i);
                if (i >= progress) //Need to delete Xs
                {
                    for (int j = 0; j < t.childCount; j++)
                    {
                        GameObject innerChild = t.GetChild(j).gameObject;
                        AnimationHelper.PopOut(innerChild).OnComplete(() => Destroy(innerChild));
                    }
                }
                else //Should be check marks
                {
                    // A slot that already holds a mark is left alone, so repeated calls do not
                    // stack checks.
                    if (t.childCount > 0) continue;
                    GameObject check = Instantiate(checkPrefab, t, false);
                    check.transform.localPosition = Vector3.zero;
                    AnimationHelper.PopIn(check, false);
                }
            }
        }

        public void IncreaseProgress()
        {
            SetProgress(++currentProgress);
        }

        public void Show()
        {
            ui.SetVisibility(true);
        }

        public void Hide(bool instant = false)
        {
            ui.SetVisibility(false);
        }

        private static void ClearChildren(Transform t)
        {
            // Destroy takes effect at the end of the frame, so childCount stays the same during
            // the loop and every index is reached.
            for (int i = 0; i < t.childCount; i++)
            {
                Destroy(t.GetChild(i).gameObject);
            }
        }
    }
}
