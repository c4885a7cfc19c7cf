/*
 * Moves this object so that a chosen pivot of its own widget bounds sits on a chosen side of a
 * reference rectangle, plus pixel and relative offsets. The rectangle comes from the container's
 * UIWidget bounds, the panel's clip region or screen size, the widget bounds of any other
 * container, or, when there is no container, the UI camera's pixel rect. Update measures the
 * rectangle, picks the anchor point, subtracts this object's pivot point, converts the result to
 * world space and assigns it. With runOnlyOnce the component disables itself after one play-mode
 * pass, and only a screen resize makes it run again.
 */
using UnityEngine;

[AddComponentMenu("NGUI/UI/BoundsAnchor")]
[ExecuteInEditMode]
public class UIBoundsAnchor : MonoBehaviour
{
    public enum Side
    {
        BottomLeft,
        Left,
        TopLeft,
        Top,
        TopRight,
        Right,
        BottomRight,
        Bottom,
        Center,
    }

    public Side side = Side.Center;
    public UIWidget.Pivot boundsPivot = UIWidget.Pivot.Center;
    public Camera uiCamera;
    /// <summary>
    /// May be a UIWidget, a UIPanel or any object with widgets under it; Update checks for these in
    /// that order.
    /// </summary>
    public GameObject container;
    /// <summary>
    /// In play mode Update disables the component after its first pass; a screen resize then calls
    /// Update directly.
    /// </summary>
    public bool runOnlyOnce = true;
    /// <summary>
    /// Fraction of the rectangle's width and height added to the anchor point; for example, 0.5 on
    /// a 200-wide rect adds 100 on x.
    /// </summary>
    public Vector2 relativeOffset = Vector2.zero;
    public Vector2 pixelOffset = Vector2.zero;

    /// <summary>
    /// Older serialized reference; Start copies it into container and clears it.
    /// </summary>
    [SerializeField][HideInInspector]
    private UIWidget widgetContainer;

    Transform mTrans;
    Animation mAnim;
    UIRoot mRoot;
    Rect mRect = new Rect();
    bool mStarted;
    /// <summary>
    /// Local position taken in Awake, restored before a plain container is measured.
    /// </summary>
    Vector3 orgPos = new Vector3();

    private void Awake()
    {
        mTrans = transform;
        mAnim = animation;
        UICamera.onScreenResize += ScreenSizeChanged;
        orgPos = transform.localPosition;
    }

    private void OnDestroy()
    {
        UICamera.onScreenResize -= ScreenSizeChanged;
    }

    void ScreenSizeChanged()
    {
        // Only needed with runOnlyOnce, because otherwise the component stays enabled and Update
        // already runs every frame. Calling Update directly works even while the component is
        // disabled.
        if(mStarted && runOnlyOnce)
        Update();
    }

    void Start()
    { 
        if (container == null && widgetContainer != null)
        {
            container = widgetContainer.gameObject;
            widgetContainer = null;
        }

        mRoot = NGUITools.FindInParents<UIRoot>(gameObject);
        if (uiCamera == null)
            uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
        Update();
        mStarted = true;
    }

    void Update()
    {
        // While an animation is playing the anchor leaves the position alone and does not override
        // the animated one.
        if (mAnim != null && mAnim.enabled && mAnim.isPlaying)
        {
            return;
        }
        bool useCamera = false;
        UIWidget wc = container == null ? null : container.GetComponent<UIWidget>();
        UIPanel pc = container != null || wc != null ? container.GetComponent<UIPanel>() : null;
        if (wc != null)
        {
            // Bounds are taken in the container's parent space, so the final point is converted
            // through that parent further down.
            Bounds b = wc.CalculateBounds(container.transform.parent);

            mRect.x = b.min.x;
            mRect.y = b.min.y;
            mRect.width = b.size.x;
            mRect.height = b.size.y;
        }
        else if (pc != null)
        {
            if (pc.clipping == UIDrawCall.Clipping.None)
            {
                // Panel is not clipped -- use the screen dimensions
                Vector2 size = NGUITools.screenSize;
                // Converts screen pixels to UIRoot units. For example, a 1920x1080 screen with
                // activeHeight 720 gives a scale of 1/3, so the rect spans -640 to 640 and -360 to
                // 360. Without a root the rect is the screen in pixels, centred on zero.
                float pixelSize = (mRoot != null) ? mRoot.activeHeight / size.y * 0.5f : 0.5f;
                mRect.xMin = -size.x * pixelSize;
                mRect.yMin = -size.y * pixelSize;
                mRect.xMax = -mRect.xMin;
                mRect.yMax = -mRect.yMin;
            }
            else
            {
                // The clip region holds the centre in x,y and the size in z,w, so half the size is
                // subtracted to reach the bottom-left corner.
                Vector4 clip = pc.finalClipRegion;
                mRect.x = clip.x - (clip.z * 0.5f);
                mRect.y = clip.y - (clip.w * 0.5f);
                mRect.width = clip.z;
                mRect.height = clip.w;
            }
        }
        else if (container != null)
        {
            // The position from Awake is restored before measuring, so a move made by an earlier
            // run does not change bounds that include this object.
            transform.localPosition = orgPos;
            Transform root = container.transform.parent;
            Bounds b = root != null ? NGUIMath.CalculateRelativeWidgetBounds(root, container.transform) :
                NGUIMath.CalculateRelativeWidgetBounds(container.transform);

            mRect.x = b.min.x;
            mRect.y = b.min.y;
            mRect.width = b.size.x;
            mRect.height = b.size.y;
        }
        else if (uiCamera != null)
        {
            // No bounds specified -- use the camera's rect dimensions instead
            useCamera = true;
            mRect = uiCamera.pixelRect;
        }
        else return;

        float cx = (mRect.xMin + mRect.xMax) * 0.5f;
        float cy = (mRect.yMin + mRect.yMax) * 0.5f;
        Vector3 v = new Vector3(cx, cy, 0f);

        // Sides on the right take xMax, the top, bottom and centre sides take the centre x, and
        // the remaining sides take xMin; y is picked the same way between top, middle and bottom.
        if (side != Side.Center)
        {
        
            if (side == Side.Right || side == Side.TopRight || side == Side.BottomRight){
                 v.x = mRect.xMax;
            }
            else if (side == Side.Top || side == Side.Center || side == Side.Bottom){
                 v.x = cx;
            }
            else{
                 v.x = mRect.xMin;
            }

            if (side == Side.Top || side == Side.TopRight || side == Side.TopLeft){
                v.y = mRect.yMax;
            }
            else if (side == Side.Left || side == Side.Center || side == Side.Right){
                 v.y = cy;
            }
            else{
                v.y = mRect.yMin;
            }
        }

        float width = mRect.width;
        float height = mRect.height;
        v.x += pixelOffset.x + relativeOffset.x * width;
        v.y += pixelOffset.y + relativeOffset.y * height;
        // These are this object's own widget bounds relative to its own transform. Subtracting the
        // chosen pivot point means that point, not the transform origin, lands on the anchor.
        Bounds local = NGUIMath.CalculateRelativeWidgetBounds(transform,false);
        Vector2 bl = GetBoundsPosition(local,boundsPivot);
        v.x -= bl.x;
        v.y -= bl.y;
        if (useCamera)
        {
            // Pixel coordinates are rounded only for an orthographic camera. The current screen
            // depth of the object is kept, so ScreenToWorldPoint returns a point at the same
            // distance from the camera.
            if (uiCamera.orthographic)
            {
                v.x = Mathf.Round(v.x);
                v.y = Mathf.Round(v.y);
            }
            Vector3 offset = uiCamera.WorldToScreenPoint(mTrans.position);
            v.z = offset.z;
            v = uiCamera.ScreenToWorldPoint(v);
        }
        else
        {
            v.x = Mathf.Round(v.x);
            v.y = Mathf.Round(v.y);

            // The anchor was worked out in the panel's local space or the container parent's local
            // space, so it is moved into world space here. The object's world z is kept.
            if (pc != null)
            {
                v = pc.cachedTransform.TransformPoint(v);
            }
            else if(container!=null)
            {
                Transform root = container.transform.parent;
                if (root != null)
                {
                    v = root.TransformPoint(v);
                }
            }
            v.z = mTrans.position.z;
        }

        // The position is written only when it has actually changed.
        if (mTrans.position != v)
        {
            mTrans.position = v;
        }
        
        if (runOnlyOnce && Application.isPlaying)
        {
            enabled = false;
        }
    }

    /// <summary>
    /// Returns the point of the bounds that matches the pivot; any pivot value not listed falls
    /// back to the centre.
    /// </summary>
    static Vector2 GetBoundsPosition(Bounds bounds, UIWidget.Pivot pivot)
    {
        switch (pivot)
        {
            case UIWidget.Pivot.TopLeft: return new Vector2(bounds.min.x, bounds.max.y);
            case UIWidget.Pivot.Top: return new Vector2(bounds.center.x, bounds.max.y);
            case UIWidget.Pivot.TopRight: return new Vector2(bounds.max.x, bounds.max.y);

            case UIWidget.Pivot.Left: return new Vector2(bounds.min.x, bounds.center.y);
            case UIWidget.Pivot.Center: return new Vector2(bounds.center.x, bounds.center.y);
            case UIWidget.Pivot.Right: return new Vector2(bounds.max.x, bounds.center.y);

            case UIWidget.Pivot.BottomLeft: return new Vector2(bounds.min.x, bounds.min.y);
            case UIWidget.Pivot.Bottom: return new Vector2(bounds.center.x, bounds.min.y);
            case UIWidget.Pivot.BottomRight: return new Vector2(bounds.max.x, bounds.min.y);
        }
        return new Vector2(bounds.center.x, bounds.center.y);
    }

}
