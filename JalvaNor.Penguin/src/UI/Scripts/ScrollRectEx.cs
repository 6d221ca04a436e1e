using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JalvaNor.Penguin.UI.Scripts
{
	/// <summary>
	/// A ScrollRect that also tells when the user starts and stops dragging it, e.g. to snap to
	/// the nearest page after a swipe.
	/// </summary>
	public class ScrollRectEx : ScrollRect
	{
		public UnityEvent OnStartScroll = new UnityEvent();
		public UnityEvent OnEndScroll = new UnityEvent();

		public override void OnBeginDrag(PointerEventData eventData)
		{
			base.OnBeginDrag(eventData);
			OnStartScroll.Invoke();
		}

		public override void OnEndDrag(PointerEventData eventData)
		{
			base.OnEndDrag(eventData);
			OnEndScroll.Invoke();
		}
	}
}
