// Stand-in for NGUI (the Unity UI toolkit): widgets with a size and pivot whose corners go through
// the transforms, panels with a clip region, the scroll view that moves content against that
// region, the event helpers, NGUITools/NGUIMath and the small containers the game uses. It holds
// state and does only what the callers need; nothing is drawn. Not NGUI.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>A rectangle of width x height placed around its transform by the pivot.</summary>
public class UIWidget : MonoBehaviour
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    public Color color = Color.white;
    public int depth;
    protected int mWidth = 100;
    protected int mHeight = 100;
    protected Pivot mPivot = Pivot.Center;

    public int width { get { return mWidth; } set { mWidth = Mathf.Max(value, 0); } }
    public int height { get { return mHeight; } set { mHeight = Mathf.Max(value, 0); } }
    public Pivot pivot { get { return mPivot; } set { mPivot = value; } }

    /// <summary>Left, bottom, right, top of the rectangle in the widget's own space.</summary>
    public virtual Vector4 drawingDimensions
    {
        get
        {
            Vector2 po = NGUIMath.GetPivotOffset(mPivot);
            float x0 = -po.x * mWidth, y0 = -po.y * mHeight;
            return new Vector4(x0, y0, x0 + mWidth, y0 + mHeight);
        }
    }

    /// <summary>Bottom-left, top-left, top-right, bottom-right in the widget's own space.</summary>
    public Vector3[] localCorners
    {
        get
        {
            Vector4 d = drawingDimensions;
            return new Vector3[] { new Vector3(d.x, d.y), new Vector3(d.x, d.w), new Vector3(d.z, d.w), new Vector3(d.z, d.y) };
        }
    }

    public Vector3[] worldCorners
    {
        get
        {
            Vector3[] c = localCorners;
            for (int i = 0; i < 4; ++i)
            {
                c[i] = transform.TransformPoint(c[i]);
            }
            return c;
        }
    }

    /// <summary>The widget's rectangle in relativeTo's space (its own space when null).</summary>
    public Bounds CalculateBounds(Transform relativeTo)
    {
        Vector3[] c = relativeTo == null ? localCorners : worldCorners;
        Bounds b = new Bounds(relativeTo == null ? c[0] : relativeTo.InverseTransformPoint(c[0]), Vector3.zero);
        for (int i = 1; i < 4; ++i)
        {
            b.Encapsulate(relativeTo == null ? c[i] : relativeTo.InverseTransformPoint(c[i]));
        }
        return b;
    }

    /// <summary>Snaps the local position to whole units.</summary>
    public virtual void MakePixelPerfect()
    {
        Vector3 p = transform.localPosition;
        transform.localPosition = new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), Mathf.Round(p.z));
    }
}

public class UIBasicSprite : UIWidget
{
    public enum Type { Simple, Sliced, Tiled, Filled, Advanced }
    public enum FillDirection { Horizontal, Vertical, Radial90, Radial180, Radial360 }

    public Type type = Type.Simple;
    public FillDirection fillDirection = FillDirection.Radial360;
    float mFillAmount = 1f;

    public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
}

public class UISprite : UIBasicSprite
{
}

public class UILabel : UIWidget
{
    string mText = string.Empty;
    public string text { get { return mText; } set { mText = value ?? string.Empty; } }
}

/// <summary>A widget that shows a UnityEngine.Sprite (or a bare texture).</summary>
public class UI2DSprite : UIBasicSprite
{
    public Sprite sprite2D;
    public Material material;
    public Vector4 border = Vector4.zero;
    Shader mShader;
    Texture mTexture;

    public Shader shader
    {
        get { return material != null ? material.shader : mShader; }
        set { mShader = value; }
    }

    public Texture mainTexture
    {
        get
        {
            if (sprite2D != null)
            {
                return sprite2D.texture;
            }
            if (mTexture != null)
            {
                return mTexture;
            }
            return material != null ? material.mainTexture : null;
        }
        set { mTexture = value; }
    }

    /// <summary>True when the shader is one of the premultiplied-alpha ones.</summary>
    public bool premultipliedAlpha
    {
        get { Shader s = shader; return s != null && s.name != null && s.name.Contains("Premultiplied"); }
    }

    /// <summary>Takes the size of the sprite's rectangle, or of the texture when there is no sprite.</summary>
    public override void MakePixelPerfect()
    {
        if (sprite2D != null)
        {
            width = Mathf.RoundToInt(sprite2D.rect.width);
            height = Mathf.RoundToInt(sprite2D.rect.height);
        }
        else if (mainTexture != null)
        {
            width = mainTexture.width;
            height = mainTexture.height;
        }
        base.MakePixelPerfect();
    }
}

public class UIRoot : MonoBehaviour
{
    /// <summary>Virtual screen height in UI units.</summary>
    public int activeHeight = 720;
}

public class UIDrawCall : MonoBehaviour
{
    public enum Clipping { None, TextureMask, SoftClip, ConstrainButDontClip }
    public Material dynamicMaterial;
}

/// <summary>
/// Clip region in the panel's own space: baseClipRegion is centre x, y and size; clipOffset moves
/// it. An unclipped panel covers the screen (in UIRoot units) around its clipOffset.
/// </summary>
public class UIPanel : MonoBehaviour
{
    public delegate void OnClippingMoved(UIPanel panel);

    public UIDrawCall.Clipping clipping = UIDrawCall.Clipping.None;
    public OnClippingMoved onClipMove;
    Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
    Vector2 mClipOffset = Vector2.zero;

    public Transform cachedTransform { get { return transform; } }
    public Vector4 baseClipRegion { get { return mClipRange; } set { mClipRange = value; } }
    public Vector2 clipOffset { get { return mClipOffset; } set { mClipOffset = value; } }
    public Vector4 finalClipRegion
    {
        get { return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w); }
    }

    /// <summary>The visible area in the panel's space: the clip region, or the screen when not clipped.</summary>
    internal Vector4 viewRegion
    {
        get
        {
            if (clipping != UIDrawCall.Clipping.None)
            {
                return finalClipRegion;
            }
            Vector2 ss = NGUITools.screenSize;
            UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
            float h = root != null ? root.activeHeight : ss.y;
            float w = ss.y > 0f ? h * ss.x / ss.y : h;
            return new Vector4(mClipOffset.x, mClipOffset.y, w, h);
        }
    }

    /// <summary>Bottom-left, top-left, top-right, bottom-right of the visible area in world space.</summary>
    public Vector3[] worldCorners
    {
        get
        {
            Vector4 r = viewRegion;
            float x0 = r.x - r.z * 0.5f, y0 = r.y - r.w * 0.5f, x1 = x0 + r.z, y1 = y0 + r.w;
            Transform t = transform;
            return new Vector3[] { t.TransformPoint(new Vector3(x0, y0)), t.TransformPoint(new Vector3(x0, y1)),
                t.TransformPoint(new Vector3(x1, y1)), t.TransformPoint(new Vector3(x1, y0)) };
        }
    }
}

/// <summary>
/// Moves its content (the children) against the panel's clip region: the transform moves one way
/// and the clip offset the other, so the region stays put in the world.
/// </summary>
[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
    public enum Movement { Horizontal, Vertical, Unrestricted, Custom }

    public Movement movement = Movement.Horizontal;
    public bool restrictWithinPanel = true;
    public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;

    public UIPanel panel { get { return GetComponent<UIPanel>(); } }

    /// <summary>Puts the content's contentPivot point on the same point of the clip region.</summary>
    public void ResetPosition()
    {
        UIPanel p = panel;
        Bounds b;
        if (p == null || !NGUIMath.TryRelativeWidgetBounds(transform, transform, false, out b))
        {
            return;
        }
        Vector4 r = p.viewRegion;
        Vector2 po = NGUIMath.GetPivotOffset(contentPivot);
        float rx = r.x - r.z * 0.5f + r.z * po.x, ry = r.y - r.w * 0.5f + r.w * po.y;
        float cx = b.min.x + b.size.x * po.x, cy = b.min.y + b.size.y * po.y;
        MoveRelative(new Vector3(rx - cx, ry - cy, 0f));
    }

    /// <summary>
    /// Scrolls at once so target's widgets (or its position when it has none) lie inside the clip
    /// region, moving as little as possible; strength (the spring speed) is not used.
    /// </summary>
    public void DragToMakeVisible(Transform target, float strength)
    {
        UIPanel p = panel;
        if (p == null || target == null)
        {
            return;
        }
        Bounds b;
        if (!NGUIMath.TryRelativeWidgetBounds(transform, target, false, out b))
        {
            b = new Bounds(transform.InverseTransformPoint(target.position), Vector3.zero);
        }
        Vector4 r = p.viewRegion;
        float x0 = r.x - r.z * 0.5f, y0 = r.y - r.w * 0.5f, x1 = x0 + r.z, y1 = y0 + r.w;
        float dx = 0f, dy = 0f;
        if (b.size.x > r.z || b.min.x < x0)
        {
            dx = x0 - b.min.x;
        }
        else if (b.max.x > x1)
        {
            dx = x1 - b.max.x;
        }
        if (b.size.y > r.w || b.max.y > y1)
        {
            dy = y1 - b.max.y;
        }
        else if (b.min.y < y0)
        {
            dy = y0 - b.min.y;
        }
        MoveRelative(new Vector3(dx, dy, 0f));
    }

    /// <summary>Moves the content by delta (in this object's space) along the allowed axes.</summary>
    void MoveRelative(Vector3 delta)
    {
        if (movement == Movement.Horizontal)
        {
            delta.y = 0f;
        }
        else if (movement == Movement.Vertical)
        {
            delta.x = 0f;
        }
        delta.z = 0f;
        if (delta == Vector3.zero)
        {
            return;
        }
        UIPanel p = panel;
        Transform t = transform;
        t.localPosition = t.localPosition + t.localRotation * Vector3.Scale(t.localScale, delta);
        p.clipOffset = p.clipOffset - new Vector2(delta.x, delta.y);
        if (p.onClipMove != null)
        {
            p.onClipMove(p);
        }
    }
}

/// <summary>Event routing: Notify sends the message to the object; presses are tracked by OnPress.</summary>
public class UICamera : MonoBehaviour
{
    public delegate void OnScreenResize();
    public static OnScreenResize onScreenResize;

    static readonly List<GameObject> s_pressed = new List<GameObject>();
    static int s_lastWidth, s_lastHeight;

    /// <summary>True between OnPress(true) and OnPress(false) sent to go through Notify.</summary>
    public static bool IsPressed(GameObject go)
    {
        s_pressed.RemoveAll(delegate(GameObject g) { return g == null; });
        return go != null && s_pressed.Contains(go);
    }

    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (go == null || !go.activeInHierarchy)
        {
            return;
        }
        if (funcName == "OnPress" && obj is bool)
        {
            s_pressed.Remove(go);
            if ((bool)obj)
            {
                s_pressed.Add(go);
            }
        }
        go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
    }

    void Awake()
    {
        if (s_lastWidth == 0)
        {
            s_lastWidth = Screen.width;
            s_lastHeight = Screen.height;
        }
    }

    /// <summary>Raises onScreenResize when the screen size has changed since the last frame.</summary>
    void Update()
    {
        if (Screen.width != s_lastWidth || Screen.height != s_lastHeight)
        {
            s_lastWidth = Screen.width;
            s_lastHeight = Screen.height;
            if (onScreenResize != null)
            {
                onScreenResize();
            }
        }
    }
}

/// <summary>Turns OnClick messages sent to its object into delegate calls.</summary>
public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);

    public VoidDelegate onClick;

    public static UIEventListener Get(GameObject go)
    {
        UIEventListener l = go.GetComponent<UIEventListener>();
        return l != null ? l : go.AddComponent<UIEventListener>();
    }

    void OnClick()
    {
        if (onClick != null)
        {
            onClick(gameObject);
        }
    }
}

public static class NGUITools
{
    public static Vector2 screenSize { get { return new Vector2(Screen.width, Screen.height); } }

    /// <summary>A copy of prefab under parent at its origin, unrotated, unscaled, on the parent's layer.</summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = (GameObject)Object.Instantiate(prefab);
        Place(parent, go);
        return go;
    }

    /// <summary>A new empty object under parent.</summary>
    public static GameObject AddChild(GameObject parent)
    {
        GameObject go = new GameObject();
        Place(parent, go);
        return go;
    }

    static void Place(GameObject parent, GameObject go)
    {
        if (parent == null)
        {
            return;
        }
        Transform t = go.transform;
        t.SetParent(parent.transform, false);
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
        go.layer = parent.layer;
    }

    /// <summary>The first T on go or one of its parents.</summary>
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        for (Transform t = go == null ? null : go.transform; t != null; t = t.parent)
        {
            T c = t.GetComponent<T>();
            if (c != null)
            {
                return c;
            }
        }
        return null;
    }

    /// <summary>An enabled camera that draws the layer, preferring one with a UICamera.</summary>
    public static Camera FindCameraForLayer(int layer)
    {
        int mask = 1 << layer;
        Camera any = null;
        foreach (Camera c in Camera.allCameras)
        {
            if ((c.cullingMask & mask) != 0)
            {
                if (c.GetComponent<UICamera>() != null)
                {
                    return c;
                }
                if (any == null)
                {
                    any = c;
                }
            }
        }
        return any;
    }

    public static void SetActive(GameObject go, bool state, bool compatibilityMode = true)
    {
        if (go != null)
        {
            go.SetActive(state);
        }
    }
}

public static class NGUIMath
{
    public static Bounds CalculateRelativeWidgetBounds(Transform trans)
    {
        return CalculateRelativeWidgetBounds(trans, trans, false);
    }

    public static Bounds CalculateRelativeWidgetBounds(Transform trans, bool considerInactive)
    {
        return CalculateRelativeWidgetBounds(trans, trans, considerInactive);
    }

    public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
    {
        return CalculateRelativeWidgetBounds(relativeTo, content, false);
    }

    /// <summary>Bounds of every widget under content, in relativeTo's space; zero when there are none.</summary>
    public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content, bool considerInactive)
    {
        Bounds b;
        return TryRelativeWidgetBounds(relativeTo, content, considerInactive, out b) ? b : new Bounds(Vector3.zero, Vector3.zero);
    }

    internal static bool TryRelativeWidgetBounds(Transform relativeTo, Transform content, bool considerInactive, out Bounds bounds)
    {
        bounds = new Bounds(Vector3.zero, Vector3.zero);
        if (content == null || relativeTo == null)
        {
            return false;
        }
        bool any = false;
        foreach (UIWidget w in content.GetComponentsInChildren<UIWidget>(considerInactive))
        {
            if (!considerInactive && !w.enabled)
            {
                continue;
            }
            foreach (Vector3 c in w.worldCorners)
            {
                Vector3 p = relativeTo.InverseTransformPoint(c);
                if (any)
                {
                    bounds.Encapsulate(p);
                }
                else
                {
                    bounds = new Bounds(p, Vector3.zero);
                    any = true;
                }
            }
        }
        return any;
    }

    /// <summary>Where the pivot sits in a rectangle: x 0 left .. 1 right, y 0 bottom .. 1 top.</summary>
    internal static Vector2 GetPivotOffset(UIWidget.Pivot pv)
    {
        float x = (pv == UIWidget.Pivot.TopLeft || pv == UIWidget.Pivot.Left || pv == UIWidget.Pivot.BottomLeft) ? 0f :
            (pv == UIWidget.Pivot.TopRight || pv == UIWidget.Pivot.Right || pv == UIWidget.Pivot.BottomRight) ? 1f : 0.5f;
        float y = (pv == UIWidget.Pivot.BottomLeft || pv == UIWidget.Pivot.Bottom || pv == UIWidget.Pivot.BottomRight) ? 0f :
            (pv == UIWidget.Pivot.TopLeft || pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.TopRight) ? 1f : 0.5f;
        return new Vector2(x, y);
    }
}

/// <summary>A growable array with a public count.</summary>
public class BetterList<T> : IEnumerable<T>
{
    T[] mBuffer = new T[8];
    public int size;

    public T this[int i] { get { return mBuffer[i]; } set { mBuffer[i] = value; } }

    public void Add(T item)
    {
        Insert(size, item);
    }

    public void Insert(int index, T item)
    {
        if (size == mBuffer.Length)
        {
            Array.Resize(ref mBuffer, size * 2);
        }
        Array.Copy(mBuffer, index, mBuffer, index + 1, size - index);
        mBuffer[index] = item;
        ++size;
    }

    public int IndexOf(T item)
    {
        return Array.IndexOf(mBuffer, item, 0, size);
    }

    public bool Remove(T item)
    {
        int i = IndexOf(item);
        if (i < 0)
        {
            return false;
        }
        RemoveAt(i);
        return true;
    }

    public void RemoveAt(int index)
    {
        if (index < 0 || index >= size)
        {
            return;
        }
        --size;
        Array.Copy(mBuffer, index + 1, mBuffer, index, size - index);
        mBuffer[size] = default(T);
    }

    public void Clear()
    {
        Array.Clear(mBuffer, 0, size);
        size = 0;
    }

    public IEnumerator<T> GetEnumerator()
    {
        for (int i = 0; i < size; ++i)
        {
            yield return mBuffer[i];
        }
    }

    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
}

/// <summary>A callback held in a list, e.g. a tween's onFinished.</summary>
public class EventDelegate
{
    public delegate void Callback();

    Callback mCallback;

    public EventDelegate(Callback call) { mCallback = call; }

    public bool Execute()
    {
        if (mCallback == null)
        {
            return false;
        }
        mCallback();
        return true;
    }

    /// <summary>Runs each entry of a copy of the list, so callbacks may change the list.</summary>
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null)
        {
            return;
        }
        foreach (EventDelegate d in list.ToArray())
        {
            if (d != null)
            {
                d.Execute();
            }
        }
    }

    /// <summary>Adds the callback unless the list already holds it.</summary>
    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        foreach (EventDelegate d in list)
        {
            if (d != null && d.mCallback == callback)
            {
                return d;
            }
        }
        EventDelegate ed = new EventDelegate(callback);
        list.Add(ed);
        return ed;
    }
}

/// <summary>Real (wall-clock) time, unaffected by the game's frame time.</summary>
public class RealTime : MonoBehaviour
{
    static int s_frame = -1;
    static float s_frameStart, s_delta;

    public static float time { get { return Time.realtimeSinceStartup; } }

    /// <summary>Real seconds between the starts of the last two frames it was read in.</summary>
    public static float deltaTime
    {
        get
        {
            if (Time.frameCount != s_frame)
            {
                float now = time;
                s_delta = s_frame < 0 ? 0f : now - s_frameStart;
                s_frame = Time.frameCount;
                s_frameStart = now;
            }
            return s_delta;
        }
    }
}

/// <summary>A value in 0..1.</summary>
public class UIProgressBar : MonoBehaviour
{
    float mValue = 1f;

    public float value
    {
        get { return mValue; }
        set { mValue = Mathf.Clamp01(value); }
    }

    /// <summary>Nothing is drawn, so there is nothing to bring up to date.</summary>
    public virtual void ForceUpdate() { }
}

public class UISlider : UIProgressBar
{
}

public class UIScrollBar : UISlider
{
    float mSize = 1f;
    public float scrollValue { get { return base.value; } set { base.value = value; } }
    public float barSize { get { return mSize; } set { mSize = Mathf.Clamp01(value); } }
}

public class UIDraggableCamera : MonoBehaviour
{
}

public class UIDragCamera : MonoBehaviour
{
    public UIDraggableCamera draggableCamera;
}

public class UIDragDropContainer : MonoBehaviour
{
    public Transform reparentTarget;
}

public class UI2DSpriteAnimation : MonoBehaviour
{
}

/// <summary>Keeps this object over target's on-screen spot, hiding its children while target is off screen.</summary>
public class UIFollowTarget : MonoBehaviour
{
    public Transform target;
    public Camera gameCamera;
    public Camera uiCamera;
    public bool disableIfInvisible = true;
    int mVisible = -1;

    void Start()
    {
        if (target != null)
        {
            if (gameCamera == null)
            {
                gameCamera = NGUITools.FindCameraForLayer(target.gameObject.layer);
            }
            if (uiCamera == null)
            {
                uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
            }
        }
    }

    void Update()
    {
        if (target == null || gameCamera == null || uiCamera == null)
        {
            return;
        }
        Vector3 sp = gameCamera.WorldToScreenPoint(target.position);
        Rect r = gameCamera.pixelRect;
        bool visible = sp.z > 0f && sp.x >= r.x && sp.x <= r.xMax && sp.y >= r.y && sp.y <= r.yMax;
        if (visible)
        {
            float depth = uiCamera.WorldToScreenPoint(transform.position).z;
            Vector3 p = uiCamera.ScreenToWorldPoint(new Vector3(sp.x, sp.y, depth));
            transform.position = new Vector3(p.x, p.y, transform.position.z);
        }
        if (disableIfInvisible && mVisible != (visible ? 1 : 0))
        {
            mVisible = visible ? 1 : 0;
            for (int i = 0; i < transform.childCount; ++i)
            {
                transform.GetChild(i).gameObject.SetActive(visible);
            }
        }
    }
}
