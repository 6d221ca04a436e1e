/*
 * Carousel that shows a list of RectTransforms through four generated slots: left, centre, right,
 * and a far slot on the side the motion heads toward. Progress is the target position in [0,1)
 * across the list. Each frame UpdateProgress eases a displayed position toward that target,
 * reparents the current item and its neighbours into the slots, then slides and scales the slots
 * by the remaining offset. Setup must build the slots from a non-empty list before anything is
 * laid out.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace JalvaNor.Penguin.UI.Scripts
{
    public class ImageScroller : MonoBehaviour
    {
        public float ContentWidth = 800;
        /// <summary>
        /// Horizontal local distance between neighbouring slot centres.
        /// </summary>
        public float Distance     = 1024;
        /// <summary>
        /// Scale a slot reaches at one Distance or more from the centre.
        /// </summary>
        public float SideScale    = 0.8f;
        /// <summary>
        /// Easing rate: each frame the gap to the target shrinks by gap times deltaTime times this
        /// value.
        /// </summary>
        [Range(.1f, 5f)]            
        public float ScrollSpeed  = 1f;

        public UnityEvent OnMove;

        private const int componentCount = 4;
        
        public bool Loop;

        [Range(-1, 2f), SerializeField]
        private float progress;
        
        [SerializeField] private RectTransform content;
        
        public float Progress
        {
            get => progress;
            // Wraps into [0,1), e.g. 1.25 becomes 0.25 and -0.25 becomes 0.75.
            set => progress = Mathf.Repeat(value, 1f);
        }
        
        public int CurrentIndex
        {
            // Index of the item whose share of [0,1) holds progress; with 4 items, progress 0.6
            // gives floor(2.4) = 2, and adding Count first keeps negatives in range.
            get => (Mathf.FloorToInt(progress * currentObjects.Count) + currentObjects.Count) % currentObjects.Count;
            set
            {
                // Maps an index to the start of its share, wrapping one step below zero: with 5
                // items, -1 gives 4/5 = 0.8.
                Progress = (value + currentObjects.Count) % (float)currentObjects.Count / currentObjects.Count;
                if (!Loop)
                {
                    Progress = Mathf.Clamp01(Progress);
                }
            }
        }

        [SerializeField] private List<RectTransform> currentObjects;
        /// <summary>
        /// The four slots: 0 left, 1 centre, 2 right, 3 far.
        /// </summary>
        [SerializeField] private List<RectTransform> currentComponents;

        private void Awake()
        {
            if (currentObjects != null && currentObjects.Count > 0)
            {
                Setup();
                CalculateLocalDistance();
            }
        }

        // Update is called once per frame
        void Update()
        {
            UpdateProgress();
        }

        public void PulseCurrent()
        {
            // Disabling the component pauses Update during the pulse; the tween's completion
            // re-enables it.
            enabled = false;
            // Slot 1 holds the current item; two yoyo loops shrink it to 0.8 and back.
            currentComponents[1].DOScale(Vector3.one * .8f, .3f).SetLoops(2, LoopType.Yoyo).OnComplete(() => enabled = true);
        }

        public void SetContent(RectTransform[] children)
        {
            currentObjects = new List<RectTransform>(children);
            Setup();
        }

        public void SetContent(List<RectTransform> children)
        {
            currentObjects = new List<RectTransform>(children);
            Setup();
        }

        private void Setup()
        {
            CalculateLocalDistance();
            
            if (currentComponents == null || currentComponents.Count == 0)
            {
                // EVIL hack for when we load an already complete ImageScroller (i.e. one CMD selects for no reason)
                for (int i = 0; i < transform.childCount; i++)
                {
                    Destroy(transform.GetChild(i).gameObject);
                }
                
                currentComponents = new List<RectTransform>(componentCount);
                for (int i = 0; i < componentCount; i++)
                {
                    GameObject rgo = new GameObject($"Child_{i}");
                    RectTransform rt = rgo.AddComponent<RectTransform>();
                    rgo.transform.SetParent(content);
                    rgo.AddComponent<CanvasRenderer>();
                    currentComponents.Add(rt);
                    
                    if (rt != null)
                    {
                        rt.anchorMin = new Vector2(.5f, 0f);
                        rt.anchorMax = new Vector2(.5f, 1f);
                        rt.sizeDelta = new Vector2(ContentWidth, 0f);
                    }
                }
            }
            UpdateProgress();
        }

        [ContextMenu("Update Progress")]
        private void UpdateProgress()
        {
            // There is nothing to lay out until Setup has built all four slots.
            if (currentComponents.Count < componentCount)
            {
                return;
            }
            
            if (Loop)
            {
                // When the target wraps across 0 or 1, the displayed position shifts by a whole
                // turn so it eases the short way: 0.9 with target 0.1 becomes -0.1 and moves
                // forward.
                if (actualProgress > .8f && progress < .2f)
                {
                    actualProgress--;
                }
                else if (actualProgress < .2f && progress > .8f)
                {
                    actualProgress++;
                }
            }
            else
            {
                progress = Mathf.Clamp01(progress);
            }
            
            float diff = progress - actualProgress;
            // Moves a fraction of the remaining gap each frame, so motion slows as it nears the
            // target.
            actualProgress += diff * Time.deltaTime * ScrollSpeed;
            float train = Mathf.Repeat(actualProgress + 2f, 1f);

            float alignedProgress = actualProgress;
            
            int        current           = CurrentIndex;
            float      currentHeadOffset = current / (float)currentObjects.Count;
            // Offset of the displayed position from the current item's start, in items: with 4
            // items, target 0.5 (index 2) and displayed 0.45, f = -0.05 / 0.25 = -0.2.
            float      f                 = (alignedProgress - currentHeadOffset) / localDistance;

            RectTransform currentObject = currentObjects[current];
            RectTransform left = null;
            int           previous     = (current + currentObjects.Count - 1) % currentObjects.Count;
            // With a single item its neighbours are itself, so the side slots get no item.
            if (previous != current)
            {
                left = currentObjects[previous];
            }

            RectTransform right = null;
            int           next  = (current + 1) % currentObjects.Count;
            if (next != current)
            {
                right = currentObjects[next];
            }

            int           farIndex = f > 0f ? (current + 2) % currentObjects.Count : (current + currentObjects.Count - 2) % currentObjects.Count;
            RectTransform far      = farIndex != current ? currentObjects[farIndex] : null;

            if (left != null)
            {
                // Items are reparented without keeping their world position, so each one sits at
                // its slot's origin; where indices coincide, as with two or three items, the later
                // assignment wins.
                left.SetParent(currentComponents[0], false);
                left.localPosition = Vector3.zero;
            }
            currentObject.SetParent(currentComponents[1], false);
            currentObject.localPosition = Vector3.zero;
            if (right != null)
            {
                right.SetParent(currentComponents[2], false);
                right.localPosition = Vector3.zero;
            }
            if (far != null)
            {
                far.SetParent(currentComponents[3], false);
                far.localPosition = Vector3.zero;
            }

            if (!Loop)
            {
                // Without looping, the left slot shows only after the first item, and the right
                // slots only while the index is below the last item.
                currentComponents[0].gameObject.SetActive(current > 0);
                currentComponents[1].gameObject.SetActive(true);
                currentComponents[2].gameObject.SetActive(current < currentObjects.Count - 1);
                currentComponents[3].gameObject.SetActive(current > 0 && current < currentObjects.Count - 1);
            }

            // Example: f = -0.2 with Distance 1024 shifts every slot about 205 units right.
            Vector3 offset = Vector3.left * Distance * f;

            currentComponents[0].localPosition = Vector3.left * Distance + offset;
            // Vector3.Lerp clamps its factor, so scale runs from 1 at the centre to SideScale at
            // one Distance away and stays there beyond.
            currentComponents[0].localScale    = Vector3.Lerp(Vector3.one, (Vector3.one * SideScale), Mathf.Abs(currentComponents[0].localPosition.x / Distance));
            currentComponents[1].localPosition = Vector3.zero + offset;
            currentComponents[1].localScale    = Vector3.Lerp(Vector3.one, (Vector3.one * SideScale), Mathf.Abs(currentComponents[1].localPosition.x / Distance));
            currentComponents[2].localPosition = Vector3.right * Distance + offset;
            currentComponents[2].localScale    = Vector3.Lerp(Vector3.one, (Vector3.one * SideScale), Mathf.Abs(currentComponents[2].localPosition.x / Distance));
            currentComponents[3].localPosition = (f > 0f ? Vector3.right : Vector3.left) * Distance * 2 + offset;
            currentComponents[3].localScale    = Vector3.Lerp(Vector3.one, (Vector3.one * SideScale), Mathf.Abs(currentComponents[3].localPosition.x / Distance));
            OnMove.Invoke();
        }
        
        private void CalculateLocalDistance()
        {
            // Share of [0,1) per item, e.g. 0.25 for 4 items; the subtracted term is zero.
            localDistance       = (1f / currentObjects.Count) - ((0) / currentObjects.Count);
        }

        private float localDistance;
        private float actualProgress;
    }
}
