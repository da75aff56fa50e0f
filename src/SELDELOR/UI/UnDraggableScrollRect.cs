/*
 * A ScrollRect whose drag handlers do nothing, so a pointer drag never moves the content, while
 * the base class's other scrolling stays in place.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace SELDELOR.UI
{
	public class UnDraggableScrollRect : UnityEngine.UI.ScrollRect
	{
		public override void OnBeginDrag(PointerEventData eventData)
		{
			
		}

		public override void OnDrag(PointerEventData eventData)
		{

		}

		public override void OnEndDrag(PointerEventData eventData)
		{
			
		}
	}
}
