/*
 * Lays out a list of child widgets end to end in a single row or column, following the movement
 * axis of the UIScrollView on the nearest parent UIPanel, and can switch off children that fall
 * outside the panel's clip area. Reposition finds the panel and scroll view, places each child
 * after the previous one using its UIWidget size, measures the children when culling is on, and
 * then runs WrapContent to set each child's visibility. Awake runs this once, hooks the panel's
 * clip-move callback so visibility is checked again on every scroll, and only then clears
 * mFirstTime, which limits onInitializeItem calls to that first pass.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("NGUI/Interaction/Better Grid")]
public class UIBetterGrid : MonoBehaviour {

    /// <summary>
    /// Receives the child's GameObject and its list index; UpdateItem passes the same index as both
    /// arguments.
    /// </summary>
    public delegate void OnInitializeItem(GameObject go,int wrapIndex, int realIndex);
    /// <summary>
    /// When false, WrapContent returns at once, so every child stays active and onInitializeItem is
    /// never called.
    /// </summary>
    public bool cullContent;
    public OnInitializeItem onInitializeItem;
    Transform mTrans;
    UIPanel mPanel;
    UIScrollView mScroll;
    bool mHorizontal;
    /// <summary>
    /// When true, new children are put at the head of the list, so after a Reposition the newest
    /// child sits at the origin.
    /// </summary>
    public bool reverse;
    /// <summary>
    /// Stays true until Awake ends, so WrapContent calls UpdateItem only during that first layout.
    /// </summary>
    bool mFirstTime = true;
    BetterList<Transform> mChildren = new BetterList<Transform>();

    /// <summary>
    /// Sum of the children's heights, filled in by CalcValidHeight.
    /// </summary>
    int mHeight;
    int mWidth;
    /// <summary>
    /// Height margins added below and above the panel's clip area in WrapContent, so children just
    /// past the edge stay active.
    /// </summary>
    int mVerMax = 36;
    int mVerMin = 36;

    int mHorMax = 36;
    int mHorMin = 36;

    /// <summary>
    /// Initial cleanup and caching.
    /// </summary>

    protected virtual void Awake()
    {
        Reposition();
        WrapContent();

        if (mScroll != null)
        {
            // Each clip move of the scroll view's panel runs WrapContent, which switches child
            // visibility while the user scrolls.
            mScroll.GetComponent<UIPanel>().onClipMove = OnMove;            
            mScroll.restrictWithinPanel = true;
        }

        mFirstTime = false;
    }

    protected virtual void OnDestroy()
    {
        mChildren.Clear();
    }

    protected virtual void OnMove(UIPanel panel)
    {
        WrapContent();
    }

    public void Remove(Transform trans)
    {
        // Only a transform that is actually in the list is destroyed, so passing a foreign
        // transform changes nothing.
        if (trans && mChildren.Remove(trans))
        {
            Destroy(trans.gameObject);
            Reposition();
        }
    }

    public void RemoveAt(int index)
    {
        if (index >= 0 && index < mChildren.size)
        {
            Transform trans = mChildren[index];
            // A child whose object is already destroyed stays in the list and is not repositioned.
            if (trans && trans.gameObject)
            {
                mChildren.RemoveAt(index);
                Destroy(trans.gameObject);
                Reposition();
            }
        }
    }

    public void RemoveAll()
    {
        for (int i = 0; i < mChildren.size; i++)
        {
            Transform trans = mChildren[i];
            if (trans && trans.gameObject)
            {
                Destroy(trans.gameObject);
            }
        }
        // The list is cleared after the loop, so children that were already destroyed are dropped
        // as well.
        mChildren.Clear();
        Reposition();
    }

    void addHead(Transform child)
    {
        mChildren.Insert(0, child);
    }

    void addTail(Transform child)
    {
        mChildren.Add(child);
    }

    /// <summary>
    /// The new child is first placed one widget size past the last child (or past the first child
    /// when reverse is set), and then Reposition overwrites that position. With fresh false the
    /// provisional position stays until the caller runs Reposition, as AddChildList does once after
    /// adding all the children.
    /// </summary>
    public void AddChild(Transform child,bool fresh=true)
    {
        var childCount = mChildren.size;
        child.parent = transform;
        this.UpdateItemSize(child);


        if (childCount != 0)
        {
            int firstIndex = 0;
            if(!reverse)
            {
                // Without reverse the child goes after the current last item; with reverse it goes
                // after index 0, the current head.
                firstIndex = childCount - 1;
            }


            if (mHorizontal)
            {
                Vector3 v = mChildren[firstIndex].localPosition;

                var width = mChildren[firstIndex].GetComponent<UIWidget> ().width;
                child.localPosition = new Vector3 (reverse ? v.x-width: v.x+width, v.y ,0);
            }
            else
            {
                Vector3 v = mChildren[firstIndex].localPosition;

                var height = mChildren[firstIndex].GetComponent<UIWidget> ().height;
                child.localPosition = new Vector3 (v.x, reverse ? v.y + height : v.y - height,0);
            }
        }

        if (reverse)
        {
            this.addHead(child);
        } else
        {
            this.addTail(child);
        }
        
        if(fresh){
            Reposition();
        }
    }

    /// <summary>
    /// Clamps pos to the range 0 to count-1 and, when reverse is set, mirrors it to count-pos-1.
    /// For example, with 5 children, reverse and pos 1, the child is inserted at index 3. Only the
    /// new child is given a position, and Reposition is not called, so the children after it keep
    /// their old positions until the next Reposition.
    /// </summary>
    public void InsertChild(Transform child,int pos)
    {
        var childCount = mChildren.size;
        child.parent = transform;
        this.UpdateItemSize(child);

        if (childCount != 0)
        {
            if(pos < 0)
            {
                pos = 0;
            }
            if(pos >= childCount)
            {
                pos = childCount - 1;
            }

            int nextIndex = pos;
            if (reverse)
            {
                nextIndex = childCount - pos - 1;
            }
            
            if (mHorizontal)
            {
                Vector3 v = mChildren[nextIndex].localPosition;

                var width = mChildren[nextIndex].GetComponent<UIWidget>().width;
                child.localPosition = new Vector3(reverse ? v.x - width : v.x + width, v.y, 0);
            }
            else
            {
                Vector3 v = mChildren[nextIndex].localPosition;

                var height = mChildren[nextIndex].GetComponent<UIWidget>().height;
                child.localPosition = new Vector3(v.x, reverse ? v.y + height : v.y - height, 0);
            }

            mChildren.Insert(nextIndex ,child);
        }
        else
        {
            mChildren.Add(child);
        }
    }

    public void AddChildList(Transform[] childs)
    {
        Debug.Log("AddChildList begTime:"+Time.realtimeSinceStartup);
        foreach(var child in childs)
        {
            this.AddChild(child,false);
        }
        Reposition();
        Debug.Log("AddChildList endTime:" + Time.realtimeSinceStartup);
    }

    public Transform GetChild(int index)
    {
        return (index >= 0 && index < mChildren.size) ? mChildren[index] : null;
    }

    public int GetChildListCount()
    {
        return this.mChildren.size;
    }

    public int GetIndex(Transform trans)
    {
        return mChildren.IndexOf(trans);
    }

    /// <summary>
    /// Returns the grid's own list, so any change the caller makes to it changes the grid's order
    /// directly.
    /// </summary>
    public BetterList<Transform> GetChildList()
    {
        return mChildren;
    }

    /// <summary>
    /// Does nothing when no scroll view was found or the index is out of range; otherwise hands the
    /// child at that index to the scroll view.
    /// </summary>
    public void DragToMakeVisible(int index,float strength)
    {
        if(this.mScroll == null)
        {
            return;
        }

        if (index < 0||index >=this.mChildren.size)
        {
            return;
        }

        var child = mChildren[index];
        this.mScroll.DragToMakeVisible(child,strength);
    }

    protected void UpdateItemSize(Transform trans){
    }

    [ContextMenu ("Execute")]
    public void Reposition ()
    {

        if (!CacheScrollView())
            return;

        ResetChildPositions ();

        // The size totals and margins are only needed for culling, so they are computed only when
        // cullContent is set.
        if (cullContent) {
            if (mHorizontal){
                CalcValidWidth();
            }
            else{
                CalcValidHeight();
            }
        }

        WrapContent ();
    }

    //延迟1帧,确保item的tran已刷新UpdateGrid
    IEnumerator updateAutoScroll(){
         yield return new WaitForEndOfFrame();
         // With reverse the newest item is at the top, so the content is pinned to its top edge;
         // otherwise it is pinned to the bottom edge.
         mScroll.contentPivot = reverse ? UIWidget.Pivot.TopLeft : UIWidget.Pivot.BottomLeft;
         mScroll.ResetPosition();
         
         // The reset runs again one frame later, after the first reset has had a frame to apply.
         yield return new WaitForEndOfFrame();
         mScroll.ResetPosition();
    }

    //自动滚到底部
    public void AutoScrollDown(){
        // StartCoroutine cannot run on an inactive GameObject, hence the activeSelf check.
        if(null != mScroll && gameObject.activeSelf){
            StartCoroutine(updateAutoScroll());
        }
    }

    /// <summary>
    /// Fills mTrans, mPanel, mScroll and mHorizontal. Returns false when there is no parent
    /// UIPanel, the panel has no UIScrollView, or the scroll view moves on any axis other than
    /// purely horizontal or vertical.
    /// </summary>
    protected bool CacheScrollView ()
    {
        mTrans = transform;
        mPanel = NGUITools.FindInParents <UIPanel> (gameObject);
        if (mPanel == null)
            return false;

        mScroll = mPanel.GetComponent <UIScrollView> ();

        if (mScroll == null)
            return false;

        if (mScroll.movement == UIScrollView.Movement.Horizontal) {
            mHorizontal = true;
        } else if (mScroll.movement == UIScrollView.Movement.Vertical) {
            mHorizontal = false;
        } else {
            return false;
        }



        return true;
    }

    /// <summary>
    /// Puts child 0 at the local origin and each later child one widget size further along the
    /// axis: right by width, or down by height. For example, heights 40 and 60 place three children
    /// at y 0, -40 and -100. Every child must carry a UIWidget.
    /// </summary>
    void ResetChildPositions(){
        if (mHorizontal) {
            for (int i = 0; i < mChildren.size; ++i) {
                Transform t = mChildren[i];
                if (i == 0) {
                    t.localPosition = new Vector3(0, 0, 0);
                } else {
                    Vector3 v = mChildren[i - 1].localPosition;
                    var width = mChildren[i - 1].GetComponent<UIWidget>().width;
                    t.localPosition = new Vector3 (v.x+width, 0, 0);
                }
            }
        } else {
            for (int i = 0; i < mChildren.size; ++i) {
                Transform t = mChildren[i];
                if (i == 0) {
                    t.localPosition = new Vector3(0, 0, 0);
                } else {
                    Vector3 v = mChildren[i - 1].localPosition;
                    var height = mChildren[i - 1].GetComponent<UIWidget>().height;
                    t.localPosition = new Vector3 (0, v.y-height, 0);
                }
            }
        }
    }

    /// <summary>
    /// Adds up the children's heights and tracks the largest and smallest. The minimum starts at
    /// 20, so mVerMin never goes above 20 even when every child is taller.
    /// </summary>
    void CalcValidHeight(){
         mHeight = 0;
         mVerMin = 20;                               
         mVerMax = 0;
        for (int i = 0; i < mChildren.size; ++i) {
                Transform t = mChildren[i];
                var height = mChildren [i].GetComponent<UIWidget> ().height;
                mHeight += height;
                if (height > mVerMax) {
                    mVerMax = height;
                }
                if (height < mVerMin) {
                    mVerMin = height;
                }
        }
    }

    /// <summary>
    /// Same calculation as CalcValidHeight, but along x, filling mWidth, mHorMax and mHorMin.
    /// </summary>
    void CalcValidWidth(){
         mWidth = 0;
         mHorMin = 20;                               
         mHorMax = 0;
        for (int i = 0; i < mChildren.size; ++i) {
                Transform t = mChildren[i];
                var width = mChildren [i].GetComponent<UIWidget> ().width;
                mWidth += width;
                if (width > mHorMax) {
                    mHorMax = width;
                }
                if (width < mHorMin) {
                    mHorMin = width;
                }
        }
    }

    void WrapContent(){
        if (!mPanel)
            return;

        if (!cullContent)
            return;

        float extents =  mHeight * 0.5f;
        // The panel corners are converted into this grid's local space so they can be compared
        // with the children's local positions; corner 0 is bottom-left and corner 2 is top-right.
        Vector3[] corners = mPanel.worldCorners;

        for (int i = 0; i < 4; ++i) {
            Vector3 v = corners [i];
            v = mTrans.InverseTransformPoint (v);
            corners [i] = v;
        }

        Vector3 center = Vector3.Lerp (corners [0], corners [2], 0.5f);

        if (mHorizontal) {
            // The visible window is the clip area widened by the smallest item size on the low
            // side and the largest item size on the high side.
            float min = corners [0].x - mHorMin;
            float max = corners [2].x + mHorMax;

            for (int i = 0, imax = mChildren.size; i < imax; ++i) {
                Transform t = mChildren [i];
                Vector3 v = t.localPosition;
                float distance = v.x - center.x;

                

                if (mFirstTime) {
                    this.UpdateItem (t, i);
                }

                if (cullContent) {
                    // The panel's clip offset, minus the grid's own local offset, moves the
                    // child's distance into the same frame as the clip area.
                    distance += mPanel.clipOffset.x - mTrans.localPosition.x;
                    
                    // A child that is currently pressed is not switched on or off, so an ongoing
                    // press or drag on it is not cut off.
                    if (!UICamera.IsPressed (t.gameObject)){
                        // Active only when strictly inside the widened window; a child exactly on
                        // a bound is deactivated.
                        NGUITools.SetActive (t.gameObject, distance > min && distance < max, false);
                    }
                }
            }
        } else {
            float min = corners [0].y - mVerMin;
            float max = corners [2].y + mVerMax;

            for (int i = 0, imax = mChildren.size; i < imax; ++i) {
                Transform t = mChildren [i];
                Vector3 v = t.localPosition;
                float distance = v.y - center.y;
                
                if (mFirstTime) {
                    this.UpdateItem (t, i);
                }
                
                if (cullContent) {
                    distance += mPanel.clipOffset.y - mTrans.localPosition.y;
                    
                    if (!UICamera.IsPressed (t.gameObject)) {
                        NGUITools.SetActive (t.gameObject, distance > min && distance < max, false);
                    }
                }
            }
        }   
    }

    /// <summary>
    /// Want to update the content of a child? Override this function.
    /// </summary>

    protected virtual void UpdateItem (Transform item, int index) {            
        if(onInitializeItem!=null){
            onInitializeItem(item.gameObject, index, index);
        }
    }
}
