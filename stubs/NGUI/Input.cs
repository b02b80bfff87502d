// Stand-in for NGUI's UICamera and UIDragDropItem. UICamera delivers no events itself: the host sets its static
// touch state (currentCamera, currentTouch, hoveredObject) and sends the events (OnPress, OnDragStart, OnDrag,
// OnDragEnd, ...) by SendMessage, as NGUI does. UIDragDropItem turns those drag events into its
// OnDragDropStart / OnDragDropMove / OnDragDropRelease(UICamera.hoveredObject) notifications.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public class MouseOrTouch
	{
		public Vector2 pos;
		public GameObject current;
	}

	public static Camera currentCamera;
	public static MouseOrTouch currentTouch;
	public static GameObject hoveredObject;
}

public class UIDragDropItem : MonoBehaviour
{
	protected Transform mParent;

	bool mDragging;

	protected virtual void Start() { }

	public void OnDragStart()
	{
		mDragging = true;
		OnDragDropStart();
	}

	public void OnDrag(Vector2 delta)
	{
		if (mDragging) OnDragDropMove(delta);
	}

	public void OnDragEnd()
	{
		if (!mDragging) return;
		mDragging = false;
		OnDragDropRelease(UICamera.hoveredObject);
	}

	// Remembers the parent the item is dragged away from.
	protected virtual void OnDragDropStart()
	{
		mParent = transform.parent;
	}

	protected virtual void OnDragDropMove(Vector2 delta) { }

	// Puts the item back under the parent it was dragged from.
	protected virtual void OnDragDropRelease(GameObject surface)
	{
		if (mParent != null) transform.parent = mParent;
	}
}
