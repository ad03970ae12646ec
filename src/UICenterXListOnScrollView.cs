using UnityEngine;

/// <summary>
/// Attaching this script to a scroll view will center it on the child nearest to the panel's center.
/// It's expected that the parent object has a UIScrollView on it, and children are reasonably uniform in width and height.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Center Scroll View on XList")]
public class UICenterXListOnScrollView : MonoBehaviour
{

    public SpringPanel.OnFinished onFinished;
    public OnCenterCallback onCenter;
    public bool instant = false;
    public XScrollViewPoint scPointList;

    public delegate void OnCenterCallback(GameObject centeredObject,int pageCount,int pageIndex);

    /// <summary>
    /// Spring strength when interpolating the position.
    /// </summary>

    public float springStrength = 8f;

    /// <summary>
    /// Maximum distance the drag needs to be for the next page to be triggered
    /// </summary>

    public float nextPageThreshold = 200f;

    /// <summary>
    /// If your content has a pivot offset this should be set to true,
    /// letting the script know to ignore the pivot offset in it's automated calculations
    /// </summary>

    public bool ignoreChildPivotOffset = true;

    /// <summary>
    /// Current page index being displayed
    /// </summary>
    private int mPageIndex;

    /// <summary>
    /// Current page count
    /// </summary>
    private int mPageCount;

    /// <summary>
    /// 当前显示页面指标
    /// </summary>
    public int pageIndex
    {
        get {
            return mPageIndex;
        }
        set
        {
            mPageIndex = value;
        }
    }

    public int pageCount
    {
        get
        {
            return mPageCount;
        }
        set
        {
            this.mPageCount = value;  
        }
    }

    UIScrollView mScrollView;
    GameObject mCenteredObject;
	XList mXlist;

    /// <summary>
    /// Centered child object.
    /// </summary>

    public GameObject centeredObject { get { return mCenteredObject; } }

    void OnEnable()
    {
        if (mScrollView) mScrollView.onDragFinished = OnDragFinished;
    }

    void OnDisable()
    {
        if (mScrollView) mScrollView.onDragFinished -= OnDragFinished;
    }

    void OnDragFinished() { if (enabled) Recenter(); }

    void OnValidate()
    {
        nextPageThreshold = Mathf.Abs(nextPageThreshold);
    }

    /// <summary>
    /// Recenter the draggable list on the center-most child.
    /// </summary>
    [ContextMenu("Execute")]
    public void Recenter()
    {
        if (mScrollView == null)
        {
            mScrollView = NGUITools.FindInParents<UIScrollView>(gameObject);

            if (mScrollView == null)
            {
                Debug.LogWarning(GetType() + " requires " + typeof(UIScrollView) + " on a parent object in order to work", this);
                enabled = false;
                return;
            }

            // Auto-configure the scroll view
            mScrollView.onDragFinished = OnDragFinished;
            if (mScrollView.horizontalScrollBar != null)
                mScrollView.horizontalScrollBar.onDragFinished = OnDragFinished;
            if (mScrollView.verticalScrollBar != null)
                mScrollView.verticalScrollBar.onDragFinished = OnDragFinished;
        }

        if (mScrollView.panel == null) return;

        if (mXlist == null)
            mXlist = gameObject.GetComponentInChildren<XList>();
        if (mXlist == null || mXlist.count < 0)
        {
            return;
        }

        Transform mTransList = mXlist.gameObject.transform;

        if (mTransList.childCount == 0)
            return;

        // Calculate the panel's center in world coordinates
        Vector3[] corners = mScrollView.panel.worldCorners;
        Vector3 panelCenter = (corners[2] + corners[0]) * 0.5f;

        // Offset this value by the momentum
        Vector3 momentum = mScrollView.currentMomentum * mScrollView.momentumAmount;
        Vector3 moveDelta = NGUIMath.SpringDampen(ref momentum, 9f, 2f);
        Vector3 pickingPoint = panelCenter - moveDelta * 0.05f;
        mScrollView.currentMomentum = Vector3.zero;

        // Determine the child who is closest to the panel's center point
        float min = float.MaxValue;
        Transform closest = null;
        int closestIndex = 0;

        mPageCount = 0;
        for (int i = 0, imax = mTransList.childCount; i < imax; ++i)
        {
            Transform t = mTransList.GetChild(i);
            if (!t.gameObject.activeInHierarchy) { continue; }
            //Calculate the distance between this transform and the center of the panel
            Vector3 localPos = mTransList.TransformPoint(GetChildLocalPos(t));
            float sqrDist = Vector3.SqrMagnitude(localPos - pickingPoint);

            if (sqrDist < min)
            {
                min = sqrDist;
                closest = t;
                closestIndex = i;
            }
            mPageCount++;
        }

        pageIndex = closestIndex;
        // If we have a touch, and nextPageThreshold is set.
        if (nextPageThreshold > 0 && UICamera.currentTouch != null &&
            //Make sure the centered object is still the object it should be
            centeredObject != null && centeredObject.transform == mTransList.GetChild(closestIndex))
        {
            Vector2 totalDelta = UICamera.currentTouch.totalDelta;
            float totalDeltaMove = 0;

            switch (mScrollView.movement)
            {
                case UIScrollView.Movement.Horizontal:
                    totalDeltaMove = totalDelta.x;
                    break;
                case UIScrollView.Movement.Vertical:
                    totalDeltaMove = totalDelta.y;
                    break;
                default:
                    totalDeltaMove = totalDelta.magnitude;
                    break;
            }

            // If the drag distance exceeds the threshold then move to the next or previous page
            if (totalDeltaMove > nextPageThreshold)
            {
                if (closestIndex > 0)
                {
                    pageIndex--;
                    closest = mTransList.GetChild(pageIndex);
                }
            }
            else if (totalDeltaMove < -nextPageThreshold && closestIndex < mTransList.childCount - 1)
            {
                pageIndex++;
                closest = mTransList.GetChild(pageIndex);
            }
        }
        CenterOn(closest, panelCenter, false);
    }

    void CenterOn(Transform target, Vector3 panelCenter, bool instant)
    {
        if (target != null && mScrollView != null && mScrollView.panel != null)
        {
            Transform panelTrans = mScrollView.panel.cachedTransform;
            mCenteredObject = target.gameObject;
            Vector3 targetWorldPos = target.parent.TransformPoint(GetChildLocalPos(target));
            // Figure out the difference between the chosen child and the panel's center in local coordinates
            Vector3 cp = panelTrans.InverseTransformPoint(targetWorldPos);
			Vector3 cc = panelTrans.InverseTransformPoint(panelCenter);
			Vector3 localOffset = cp - cc;
			

            // Offset shouldn't occur if blocked
            if (!mScrollView.canMoveHorizontally) localOffset.x = 0f;
            if (!mScrollView.canMoveVertically) localOffset.y = 0f;
            localOffset.z = 0f;

            if (instant)
            {
                panelTrans.localPosition = panelTrans.localPosition - localOffset; //Offset the position by that different
				Vector4 clipOffset = mScrollView.panel.clipOffset;
				clipOffset.x += localOffset.x;
				clipOffset.y += localOffset.y;
				mScrollView.panel.clipOffset = clipOffset;
            }
            else
            {
                // Spring the panel to this calculated position
                SpringPanel sp = SpringPanel.Begin(mScrollView.panel.cachedGameObject, panelTrans.localPosition - localOffset, springStrength);
                sp.onFinished = onFinished;
            }
        }
        else mCenteredObject = null; //If no target they are effectively looking at no items

        if (onCenter != null)
            onCenter(mCenteredObject, pageCount, pageIndex);
        if (scPointList != null)
            scPointList.UpdatePointList(mPageCount, pageIndex);
    }

    public void CenterOn(Transform target, bool instant)
    {
        if (mScrollView != null && mScrollView.panel != null)
        {
            Vector3[] corners = mScrollView.panel.worldCorners;
            Vector3 panelCenter = (corners[2] + corners[0]) * 0.5f;
            CenterOn(target, panelCenter, instant);
        }
    }

    /// <summary>
    /// 查询下一张
    /// </summary>
	public void CenterNext()
	{
		if (pageIndex >= mXlist.count - 1)
			return;
		pageIndex++;
		CenterOn (mXlist [pageIndex].transform, false);

	}

    /// <summary>
    /// 查询前一张
    /// </summary>
    public void CenterPre()
    {
        if (pageIndex <= 0)
            return;
        pageIndex--;
        CenterOn(mXlist[pageIndex].transform, false);

    }

    Vector3 GetChildLocalPos(Transform t)
    {
        Vector3 p = t.localPosition;

        if (ignoreChildPivotOffset)
        {
            UIWidget w = t.gameObject.GetComponent<UIWidget>();
            if (w != null)
            {
                float sx = w.width * t.localScale.x;
                float sy = w.height * t.localScale.y;

                p.x -= (w.pivotOffset.x - 0.5f) * sx;
                p.y -= (w.pivotOffset.y - 0.5f) * sy;
            }
        }

        return p;
    }

    /// <summary>
    /// 设置回调
    /// </summary>
    public void SetListener(OnCenterCallback cb)
    {
        onCenter = cb;
    }

	private bool RestrictWithinBounds(UIScrollView sc,Vector2 clipOffset)
	{
		var bounds = sc.bounds;
		var constraint = CalculateConstrainOffset(sc.panel, bounds.min, bounds.max, clipOffset);
		
		//x, y float
		if (constraint.sqrMagnitude > 0.1f)
		{
			Vector3 pos = sc.panel.transform.localPosition + constraint;
			pos.x = Mathf.Round(pos.x);
			pos.y = Mathf.Round(pos.y);
			SpringPanel.Begin(sc.panel.gameObject, pos, 13f).strength = 8f;
			return true;
		}
		return false;
	}
	
	Vector3  CalculateConstrainOffset(UIPanel panel, Vector2 min, Vector2 max, Vector2 clipOffset)
	{
		Vector4 clipRegion = GetFinalClipRegion(mScrollView.panel, clipOffset);
		float hw = clipRegion.z * 0.5f;
		float hh = clipRegion.w * 0.5f;
		
		Vector2 nMin = new Vector2(min.x, min.y);
		Vector2 nMax = new Vector2(max.x , max.y);
		Vector2 nMinRe = new Vector2(clipRegion.x - hw, clipRegion.y - hh);
		Vector2 nMaxRe = new Vector2(clipRegion.x + hw, clipRegion.y + hh);
		
		if (panel.clipping == UIDrawCall.Clipping.SoftClip)
		{
			Vector2 softness = panel.clipSoftness;
			nMinRe.x += softness.x;
			nMinRe.y += softness.y;
			nMaxRe.x -= softness.x;
			nMaxRe.y -= softness.y;
		}

		return NGUIMath.ConstrainRect(nMin, nMax, nMinRe, nMaxRe);
	}

	private Vector4  GetFinalClipRegion(UIPanel panel, Vector2 clipOffset)
	{
		Vector2 viewSize = panel.GetViewSize();
		if (panel.clipping != UIDrawCall.Clipping.None)
		{
			Vector4 baseClipRegion = panel.baseClipRegion;
			return new Vector4(baseClipRegion.x + clipOffset.x, panel.baseClipRegion.y + clipOffset.y, viewSize.x, viewSize.y);
		}
		return new Vector4(0f, 0f, viewSize.x , viewSize.y);
	}
}
