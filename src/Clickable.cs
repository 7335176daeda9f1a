/*
 * Raises its click event on pointer down, not on release, for the object it is attached to.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class Clickable : MonoBehaviour, IPointerDownHandler {
	public UnityEvent click;
	#region IPointerDownHandler implementation

	void IPointerDownHandler.OnPointerDown (PointerEventData eventData)
	{
		click.Invoke ();
	}

	#endregion
}
