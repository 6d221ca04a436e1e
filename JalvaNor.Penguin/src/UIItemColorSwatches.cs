/*
 * Shows or hides a list of child UI items as one group, staggering each child by its horizontal
 * distance from this object's parent. SetVisibility sets currentCounter to the child count and
 * subscribes ChildShowComplete or ChildHideComplete to each child's completion event. Each
 * finished, null or skipped child decrements the counter. Reaching zero raises this item's own
 * OnShowComplete or OnHideComplete, clears Animating and unsubscribes the handlers. Visible is
 * derived from the children rather than stored.
 */
using System.Collections;
using System.Collections.Generic;
using JalvaNor.Penguin.UI.Animation;
using UnityEngine;

// ReSharper disable once CheckNamespace
public class UIItemColorSwatches : UiItemBase
{
    [SerializeField]
    private float maxDelay = 1f;

    [SerializeField]
    private List<UiItemBase> children = new List<UiItemBase>();

    [SerializeField]
    private bool reverseOnHide = true;

    /// <summary>
    /// Number of children still expected to report completion for the current show or hide. It is
    /// reset on every SetVisibility call.
    /// </summary>
    private int currentCounter;

    public override bool Visible {
        // True when at least one non-null child is visible. An empty list reads as hidden.
        get { return children.Find((uiItem) => { return uiItem != null && uiItem.Visible; }) != null; }
        protected set { base.Visible = value; }
    }

    protected override void SetVisibility(bool visibility, bool instant)
    {

        Animating = true;

        if (visibility)
        {
            gameObject.SetActive(true);
            if (!gameObject.activeSelf)
            {
                instant = true;
            }

            if (OnShow != null)
                OnShow();
        }
        else
        {
            if (OnHide != null)
                OnHide();
        }

        // Null children are counted too. They cannot raise events, so the routines below decrement
        // the counter for them directly.
        currentCounter = children.Count;

        if (currentCounter > 0)
        {
            foreach (UiItemBase child in children)
            {
                if (child != null)
                {
                    // Removing both handlers first keeps a child from being subscribed twice after
                    // repeated toggles. A double subscription would decrement the counter twice
                    // for one child.
                    child.OnShowComplete -= ChildShowComplete;
                    child.OnHideComplete -= ChildHideComplete;
                    if (visibility)
                    {
                        child.OnShowComplete += ChildShowComplete;
                    }
                    else
                    {
                        child.OnHideComplete += ChildHideComplete;
                    }
                }
            }

            // Coroutines cannot be started on an inactive object, so the instant path is taken
            // whenever the hierarchy is inactive.
            if (instant || !gameObject.activeInHierarchy)
            {
                SetVisibilityInstantAll(visibility);
            }
            else
            {
                StartCoroutine(StartIntervalRoutine(visibility));
            }
        }
        else
        {
            // With no children the group completes at once: the counter goes from 0 to -1, which
            // still meets the <= 0 check.
            if (visibility)
            {
                ChildShowComplete();
            }
            else
            {
                ChildHideComplete();
            }
        }
    }

    protected override void Reset()
    {
    }

    private IEnumerator StartIntervalRoutine(bool visible)
    {
        foreach (UiItemBase uiItem in children)
        {
            if (uiItem == null || uiItem.IgnoreInSequence)
            {
                if (visible)
                {
                    ChildShowComplete();
                }
                else
                {
                    ChildHideComplete();
                }
            }
            else
            {
                // The delay is the distance as a fraction of screen width: with maxDelay 1 and a
                // 1920-wide screen, a child 480 units away waits 0.25 s. Lerp clamps, so any
                // distance past the screen width waits maxDelay.
                float distance = Mathf.Abs(transform.parent.position.x - uiItem.transform.position.x);

                // When hiding, the distance is mirrored so far children go first: 480 becomes
                // 1440, a 0.75 s wait.
                if (!visible && reverseOnHide) distance = Screen.width - distance;

                StartCoroutine(DelayedSetVisibility(uiItem, visible, Mathf.Lerp(0f, maxDelay, (distance / Screen.width))));
            }
        }

        // This routine never waits itself; the per-child coroutines carry the delays.
        yield break;
    }

    private IEnumerator DelayedSetVisibility(UiItemBase uiItem, bool visibility, float delay)
    {
        yield return new WaitForSeconds(delay);
        uiItem.SetVisibility(visibility);
    }

    private void SetVisibilityInstantAll(bool visible)
    {
        foreach (UiItemBase uiItem in children)
        {
            if (uiItem == null)
            {
                if (visible)
                {
                    ChildShowComplete();
                }
                else
                {
                    ChildHideComplete();
                }
                continue;
            }
            if (uiItem.IgnoreInSequence)
            {
                if (visible)
                {
                    ChildShowComplete();
                }
                else
                {
                    ChildHideComplete();
                }
            }
            else
            {
                // Completion for these children arrives through the handlers subscribed in
                // SetVisibility, not from this loop.
                uiItem.SetInstantVisibility(visible);
            }
        }
    }

    private void ChildShowComplete()
    {
        currentCounter -= 1;
        if (currentCounter <= 0)
        {
            if (OnShowComplete != null)
            {
                OnShowComplete();
            }

            // Interactivity is restored only when a show completes; the hide path does not touch
            // it.
            SetInteractable(true);
            Animating = false;

            foreach (UiItemBase child in children)
            {
                if (child != null)
                    child.OnShowComplete -= ChildShowComplete;
            }
        }
    }

    private void ChildHideComplete()
    {
        currentCounter -= 1;
        if (currentCounter <= 0)
        {
            if (OnHideComplete != null)
            {
                OnHideComplete();
            }

            Animating = false;

            foreach (UiItemBase child in children)
            {
                if (child != null)
                    child.OnHideComplete -= ChildHideComplete;
            }
        }
    }

    /// <summary>
    /// An item added while a sequence runs is not counted in currentCounter until the next
    /// SetVisibility.
    /// </summary>
    public void Add(UiItemBase item)
    {
        children.Add(item);
    }

    /// <summary>
    /// Removes item from sequence
    /// NOTE: if the sequence is playing and the item has not yet faded in, the OnShowComplete event might not be called if the item was the last one
    /// </summary>
    /// <param name="item"></param>
    public void Remove(UiItemBase item)
    {
        if (item == null)
        {
            return;
        }

        children.Remove(item);
    }

    public void Clear()
    {
        for (int i = children.Count - 1; i >= 0; i--)
        {
            UiItemBase child = children[i];
            Remove(child);
        }
        children.Clear();
    }
}
