/*
 * Carries one drag event: the dragged transform, its drag stage and Unity's pointer data, all set
 * together by the constructor.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Miveno
{
	public struct DragInputArgs
	{
		public Transform DragTarget;
		public DragState DragState;
		public PointerEventData EventData;

		public DragInputArgs(Transform dragTarget, DragState dragState, PointerEventData eventData)
		{
			DragTarget = dragTarget;
			DragState = dragState;
			EventData = eventData;
		}
	}
}
