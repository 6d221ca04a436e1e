/*
 * Master toggle for a set of child toggles, registered from the inspector list or through
 * RegisterToggle. The master turns on only when every child is on and turns off as soon as any
 * child turns off. Clicking it sets all children to the opposite of the master's current state,
 * recursing into children that are themselves SelectAllToggle. ListenToChildren suppresses the
 * feedback from those changes while they are made. The master Toggle is made non-interactable, so
 * its state is changed by this component rather than by the Toggle's own click handling.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SelectAllToggle : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
{
  public Toggle Toggle;

  public List<Toggle> InspectorChildren = new List<Toggle>();

  private List<Toggle> children         = new List<Toggle>();

  /// <summary>
  /// This starts false, so child changes are ignored until the first SetAllTogglesValues call sets
  /// it to true.
  /// </summary>
  public bool ListenToChildren { get; private set; }

  private void Awake()
  {
    Toggle.interactable = false;

    foreach (var child in InspectorChildren)
    {
      RegisterToggle(child);
    }
  }

  private void OnEnable()
  {
    Toggle.onValueChanged.AddListener(OnValueChanged);
  }

  private void OnDisable()
  {
    Toggle.onValueChanged.RemoveListener(OnValueChanged);
  }

  private void OnValueChanged(bool isOn)
  {
  }

  public void RegisterToggle(Toggle toggle)
  {
    // A duplicate registration is ignored, so a toggle never gets a second listener.
    if (children.Contains(toggle))
      return;

    children.Add(toggle);
    toggle.onValueChanged.AddListener(ChildToggleValueChanged);
  }

  public void UnregisterToggle(Toggle toggle)
  {
    if (!children.Contains(toggle))
      return;

    children.Remove(toggle);
    toggle.onValueChanged.RemoveListener(ChildToggleValueChanged);
  }

  public void UnregisterAllToggles()
  {
    // Children are removed from the front until the list is empty, and each one's listener is
    // detached first.
    while (children.Count > 0)
    {
      children[0].onValueChanged.RemoveListener(ChildToggleValueChanged);
      children.RemoveAt(0);
    }
  }

  private void ChildToggleValueChanged(bool isOn)
  {
    if (!ListenToChildren)
      return;

    if (isOn)
    {
      bool areAllChildrenActivated = true;

      foreach (var child in children)
      {
        if (!child.isOn)
        {
          areAllChildrenActivated = false;
          break;
        }
      }

      // Turning one child on rechecks all of them; with 3 of 4 children on, the master stays off.
      Toggle.isOn = areAllChildrenActivated;
    }
    else
    {
      Toggle.isOn = false;
    }
  }

  void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
  {
  }

  void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
  {
  }

  void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
  {
    RecursiveCheck(transform);
  }

  /// <summary>
  /// Walks up the chain of CanvasGroups from this object. It flips all toggles when it reaches a
  /// null transform, finds no group, or finds an interactable group that ignores its parent groups.
  /// A non-interactable group stops the walk with no change.
  /// </summary>
  private void RecursiveCheck(Transform t)
  {
    if (t == null)
    {
      SetAllTogglesValues(!Toggle.isOn);
      return;
    }

    var group = t.GetComponentInParent<CanvasGroup>();

    if(group == null)
    {
      SetAllTogglesValues(!Toggle.isOn);
      return;
    }

    if (group.interactable)
    {
      if(group.ignoreParentGroups)
      {
        SetAllTogglesValues(!Toggle.isOn);
      }
      else
      {
        RecursiveCheck(group.transform.parent);
      }
    }
  }

  public void ToggleSelected()
  {
    SetAllTogglesValues(!Toggle.isOn);
  }

  public void SetAllTogglesValues(bool value)
  {
    // Listening is switched off while values are set, so the child callbacks triggered below do
    // not recompute the master in the middle of the update.
    ListenToChildren = false;
    Toggle.isOn = value;

    foreach (var child in children)
    {
      SelectAllToggle selectAll = child.GetComponent<SelectAllToggle>();

      if (selectAll != null)
      {
        // A nested select-all child is set through its own method, so its children follow as well.
        selectAll.SetAllTogglesValues(value);
      }
      else
      {
        child.isOn = value;
      }
    }

    ListenToChildren = true;
  }

  [ContextMenu("Log info")]
  private void LogInfo()
  {
    var countOn = 0;

    for (int i = 0; i < children.Count; i++)
    {
      countOn += children[i].isOn ? 1 : 0;
    }

    Debug.Log(string.Format("{0}/{1}", countOn, children.Count));
  }
}
