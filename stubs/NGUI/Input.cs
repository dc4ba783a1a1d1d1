// Stand-in for the NGUI toolkit (global namespace): input (UICamera's touch state and input lock, UIButtonMessage, UIToggle)
// and drag and drop (UIDragDropItem, UIDragDropContainer, UIDragScrollView). The host or a test plays the touch: it sets the
// UICamera statics and sends the NGUI events (OnClick, OnPress, OnDragStart, OnDrag, OnDragEnd) to the touched object.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	/// <summary>One finger or the mouse: where it is and how far it has moved since it went down.</summary>
	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 totalDelta;
	}

	static readonly Dictionary<int, MouseOrTouch> mTouches = new Dictionary<int, MouseOrTouch>();
	static int mInputLocks;

	public static Camera currentCamera;
	public static MouseOrTouch currentTouch;
	public static int currentTouchID = -1;
	public static Vector2 lastTouchPosition;
	/// <summary>The object under the touch; a drag ends on it.</summary>
	public static GameObject hoveredObject;
	/// <summary>While set, only this object takes taps.</summary>
	public static GameObject ColliderRestriction;

	public static MouseOrTouch GetTouch(int id)
	{
		if (!mTouches.TryGetValue(id, out MouseOrTouch touch))
			mTouches[id] = touch = new MouseOrTouch();
		return touch;
	}

	/// <summary>Locks are counted: input stays locked until each lock has been unlocked.</summary>
	public static void LockInput() { mInputLocks++; }

	public static void UnlockInput()
	{
		if (mInputLocks > 0)
			mInputLocks--;
	}

	public static bool IsInputLocked() { return mInputLocks > 0; }
}

/// <summary>When its object is clicked, sends functionName to target (its own object when none).</summary>
public class UIButtonMessage : MonoBehaviour
{
	public GameObject target;
	public string functionName;

	void OnClick()
	{
		if (enabled)
			(target != null ? target : gameObject).SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}

/// <summary>A check box; the screens use it as a tab, which a click checks.</summary>
public class UIToggle : MonoBehaviour
{
	public bool value;
	bool mStarted;

	void Start() { mStarted = true; }

	void OnClick()
	{
		if (enabled)
			value = true;
	}

	public bool IsStarted() { return mStarted; }
}

/// <summary>Scrolls a list when its object is dragged; switched off while an item is dragged out.</summary>
public class UIDragScrollView : MonoBehaviour { }

/// <summary>Where a dragged item may be dropped; the item goes under reparentTarget (this object when none).</summary>
public class UIDragDropContainer : MonoBehaviour
{
	public Transform reparentTarget;
}

/// <summary>
/// An item that follows a drag and, when dropped, goes under the container it lands on (else back to its parent), then
/// has its grid or table lay it out.
/// </summary>
public class UIDragDropItem : MonoBehaviour
{
	public bool cloneOnDrag;
	protected Transform mTrans;
	protected Transform mParent;
	protected Collider mCollider;
	protected UIGrid mGrid;
	protected UITable mTable;
	protected int mTouchID = int.MinValue;
	protected UIDragScrollView mDragScrollView;

	protected virtual void Start()
	{
		mTrans = transform;
		mCollider = collider;
		mDragScrollView = GetComponent<UIDragScrollView>();
	}

	void OnDragStart()
	{
		if (enabled && mTouchID == int.MinValue)
			OnDragDropStart();
	}

	void OnDrag(Vector2 delta)
	{
		if (enabled && mTouchID == UICamera.currentTouchID)
			mTrans.localPosition += (Vector3)delta;
	}

	void OnDragEnd()
	{
		if (enabled && mTouchID == UICamera.currentTouchID)
			OnDragDropRelease(UICamera.hoveredObject);
	}

	/// <summary>Takes the item out of its list's control and binds it to the current touch.</summary>
	protected virtual void OnDragDropStart()
	{
		if (mDragScrollView != null) mDragScrollView.enabled = false;
		if (mCollider != null) mCollider.enabled = false;
		mTouchID = UICamera.currentTouchID;
		mParent = mTrans.parent;
		mGrid = NGUITools.FindInParents<UIGrid>(mParent);
		mTable = NGUITools.FindInParents<UITable>(mParent);
		if (mGrid != null) mGrid.repositionNow = true;
		if (mTable != null) mTable.repositionNow = true;
	}

	protected virtual void OnDragDropRelease(GameObject surface)
	{
		mTouchID = int.MinValue;
		if (mCollider != null) mCollider.enabled = true;
		UIDragDropContainer container = surface ? NGUITools.FindInParents<UIDragDropContainer>(surface) : null;
		if (container != null)
			mTrans.parent = container.reparentTarget != null ? container.reparentTarget : container.transform;
		else
			mTrans.parent = mParent;
		mParent = mTrans.parent;
		mGrid = NGUITools.FindInParents<UIGrid>(mParent);
		mTable = NGUITools.FindInParents<UITable>(mParent);
		if (mDragScrollView != null) mDragScrollView.enabled = true;
		if (mGrid != null) mGrid.repositionNow = true;
		if (mTable != null) mTable.repositionNow = true;
	}
}
