/*
 * Drag-and-drop crew card for the deck editor. A card starts in a list under its original parent,
 * can be dragged up onto the ship area, and on release either snaps to the nearest ship node or
 * returns to the list. SnapToNode keeps each ShipNodeInfo's mOccupant in step with the card's
 * mSnappedNode, sends a displaced occupant to the dropped card's old node, and tells
 * EditDeckController when occupants change. Each frame the card samples its drag-transition tweens
 * by its height above the grid. EarlyInit has to be called to run the base Start, because Start is
 * overridden to do nothing.
 */
using UnityEngine;

public class CrewListDragDropItem : UIDragDropItem
{
    /// <summary>
    /// A list drag is refused when its sideways movement beats its upward movement by this factor;
    /// for example, delta (5, 3) is refused because 5 &gt; 3 × 1.6 = 4.8.
    /// </summary>
    const float PreferDragFactor = 1.6f;
    public UILabel      PirateName;
    public UISprite     PiratePortrait;
    public GameObject   PiratePortraitGroup;
    public UITexture    PirateWeapon;
	public UITexture	PirateWeaponFrame;
    public GameObject   PirateWeaponGroup;
    public UILabel      PirateStatATK;
    public UILabel      PirateStatHP;
    public GameObject   PirateStatsGroup;
    public UISprite     IconGlowForRequired;
    public UILabel      LabelForRequired;

    public UIPlayTween IconSwapScaleTween;
    public UILabel PirateLevel;

    public GameObject DragTransitionTween;
    public UIPlayTween DropOnShipTween;
    public UIPlayTween DropOnListTween;

    Pirate mPirateData;
    Transform mOriginalParent;
    EditDeckController.ShipNodeInfo mSnappedNode;

    public void SetOriginalParent(Transform parent)
    {
        mOriginalParent = parent;
    }

    /// <summary>
    /// Runs UIDragDropItem's Start on demand, because the override below does nothing, so whatever
    /// the base class sets up there is ready before a drag.
    /// </summary>
    public void EarlyInit()
    {
        base.Start();
    }

    protected override void Start()
    {
        // Intentionally blank, don't want this function to execute as init happens too early
    }

    public void SetPirateData(Pirate pirate)
    {
        mPirateData = pirate;

        if (pirate.Data.TutorialButtonState == "CrewQuarters")
        {
            TutorialController.GetInstance().SetStateCollider(TutorialState.EditDeck.ToString(), this.gameObject, false, true);
        }
    }

    public Pirate GetPirateData()
    {
        return mPirateData;
    }

    // Compensate for any outside springs, because we don't want Pirates hanging out in the list
    protected override void OnDragDropStart()
    {
        // A card in its list, or with no parent yet, starts dragging only when moving upward and
        // not too far sideways; a card already on the ship drags in any direction.
        if (mParent == null || mParent == mOriginalParent)
        {
            // Only allow vertical dragging
            Vector2 delta = UICamera.currentTouch.totalDelta;
            if (delta.y <= 0.0f)
                return;

            if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y * PreferDragFactor))
                return;
        }

        // Springs left over from an earlier snap are switched off so they don't pull the card back
        // while it is being dragged.
        foreach(SpringPosition spring in gameObject.GetComponents<SpringPosition>())
        {
            spring.enabled = false;
        }

        base.OnDragDropStart();
    }

    // Compensate for UIDragDropItem's stupid hardcoded camera usage and physics check
    protected override void OnDragDropRelease (GameObject surface)
    {
        if (!cloneOnDrag)
        {
            // On the first release, the current parent is recorded as the card's list home if
            // SetOriginalParent was never called.
            if (mOriginalParent == null)
                mOriginalParent = mParent;

            mTouchID = int.MinValue;
            if (mCollider != null) mCollider.enabled = true;

            UIDragDropContainer container = surface ? NGUITools.FindInParents<UIDragDropContainer>(surface) : null;

            if (container != null)
            {
                // The card is reparented under the container, or under its reparentTarget, and its
                // z is flattened to 0.
                mTrans.parent = (container.reparentTarget != null) ? container.reparentTarget : container.transform;
                Vector3 pos = mTrans.localPosition;
                pos.z = 0f;
                mTrans.localPosition = pos;
                
               // A drop into any container other than the list sends the card to the ship node
               // nearest its transform; a null result returns it to the list through SnapToNode.
               if (mTrans.parent != mOriginalParent)
                {
                    EditDeckController.ShipNodeInfo closestNode = Singleton<EditDeckController>.Instance.GetClosestShipNode(mTrans);
                    SnapToNode(closestNode, false, null);
                    DropOnShipTween.SendClick();
                    // During the edit-deck tutorial, a successful placement stops the hint tween
                    // and advances the tutorial.
                    if (closestNode != null && TutorialController.GetInstance().GetTutorialState() == TutorialState.EditDeck)
                    {
                        Singleton<EditDeckController>.Instance.StopDragTutorialTween.SendClick();
                        TutorialController.GetInstance().AdvanceState();
                    }
                }
                else
                {
                    SnapToNode(null, false, null);
                }
            }
            else SnapToNode(null, false, null);

            // Refreshes the cached parent, grid and table after the new parent has been set by the
            // steps above.
            OnReparent();
        }
        else NGUITools.Destroy(gameObject);
    }

    /// <summary>
    /// After any parent change, finds the grid and table again and asks them to reposition, so the
    /// layout gains the card or closes the gap it left.
    /// </summary>
    void OnReparent()
    {
        mParent = mTrans.parent;
        mGrid = NGUITools.FindInParents<UIGrid>(mParent);
        mTable = NGUITools.FindInParents<UITable>(mParent);
        if (mDragScrollView != null) mDragScrollView.enabled = true;
        NGUITools.MarkParentAsChanged(gameObject);
        if (mTable != null) mTable.repositionNow = true;
        if (mGrid != null) mGrid.repositionNow = true;
    }

    /// <summary>
    /// Moves the card to newNode, or back to the list when newNode is null. The old node is vacated
    /// first; an occupant of newNode is snapped to the old node, or to its list when the old node
    /// is null. onEntry places the card instantly instead of springing it and skips the
    /// occupant-changed notice; a reparentTarget, when given, reparents the card first.
    /// </summary>
    public void SnapToNode(EditDeckController.ShipNodeInfo newNode, bool onEntry, Transform reparentTarget)
    {
        if (reparentTarget)
        {
            mTrans.parent = reparentTarget;
            OnReparent();
        }

        EditDeckController.ShipNodeInfo oldNode = mSnappedNode;
        if (oldNode != null) 
        {
            oldNode.mOccupant = null;
        }
        mSnappedNode = newNode;

        // Move to target node
        if (newNode != null)
        {
            if (onEntry)
                mTrans.position = newNode.mTransform.position;
            else
                SpringPosition.Begin(gameObject, newNode.mTransform.position, 15f).worldSpace = true;
            
            if (newNode.mOccupant != null)
            {
                CrewListDragDropItem occ = newNode.mOccupant.GetComponent<CrewListDragDropItem>();
                occ.SnapToNode(oldNode, onEntry, reparentTarget);
            }
            // This has to come after the displaced card's SnapToNode, because that call clears
            // newNode.mOccupant as that card leaves it.
            newNode.mOccupant = mTrans;
        }
        // Move back to list
        else        
        {
            // Snapping to a node uses world-space springs; they are reset to local space before
            // the card goes back under its list parent.
            foreach(SpringPosition spring in gameObject.GetComponents<SpringPosition>())
            {
                spring.worldSpace = false;
            }
            
            mTrans.parent = mOriginalParent;
            if (mDragScrollView != null) mDragScrollView.enabled = false;
            OnReparent();
        }

        // Don't call this on the initial subscribing of shipnodes,
        // it will overwrite the ship count if it was initialized from ship sort order.
        if (!onEntry)
        {
            Singleton<EditDeckController>.Instance.OnShipOccupantsChanged();
        }
    }

    void Update()
    {
        UpdateDragTweens();        
    }

    public void UpdateDragTweens()
    {
        if (DragTransitionTween == null)
            return;

        // Convert current height to value 0 to 1, where 0 is at hidden area on list and 1 is at grid slot
        float height = transform.position.y;
        // The tween is 0 at the grid's y and 1 at 0.5 world units above it, clamped in between;
        // for example, grid at -1 and card at -0.75 gives 0.25 / 0.5 = 0.5.
        float scrollHeight = height - Singleton<EditDeckController>.Instance.GetGridYPos();
        float tweenValue = scrollHeight / 0.5f;

        if (tweenValue > 1.0f) tweenValue = 1.0f;
        else if (tweenValue < 0.0f) tweenValue = 0.0f;

        var tweeners = DragTransitionTween.GetComponents<UIPlayTween>();
        foreach (UIPlayTween tween in tweeners)
        {
            var subTweeners = tween.tweenTarget.GetComponents<UITweener>();
            foreach (UITweener tweener in subTweeners)
            {
                // Sample sets each tween directly to that fraction without playing it.
                tweener.Sample(tweenValue, false);
            }
        }
    }

}
