// Stand-in for NGUI's (the Unity UI toolkit's) time-driven effects: the tweener base with
// TweenPosition, and the typewriter effect that reveals a label's text. They run on game time
// (Time.deltaTime / Time.time, as the frame loop steps it), hold state and do only what the
// callers need. Not NGUI.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs its factor from 0 to 1 over duration seconds of game time; at 1 it runs onFinished with
/// current set to itself and then disables itself (unless a callback began it again).
/// </summary>
public abstract class UITweener : MonoBehaviour
{
    public static UITweener current;

    public float duration = 1f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();
    float mFactor;
    int mRun;
    int mBeginFrame = -1;

    public void AddOnFinished(EventDelegate.Callback del)
    {
        EventDelegate.Add(onFinished, del);
    }

    /// <summary>Applies the tween at factor (0 start .. 1 end).</summary>
    protected abstract void OnUpdate(float factor);

    void Update()
    {
        // The frame that began the tween does not move it; the first step is the next frame.
        if (Time.frameCount == mBeginFrame)
        {
            return;
        }
        mFactor = duration > 0f ? Mathf.Clamp01(mFactor + Time.deltaTime / duration) : 1f;
        OnUpdate(mFactor);
        if (mFactor >= 1f)
        {
            int run = mRun;
            UITweener before = current;
            current = this;
            EventDelegate.Execute(onFinished);
            current = before;
            if (run == mRun)
            {
                enabled = false;
            }
        }
    }

    /// <summary>The T on go (added if missing), restarted from the beginning with no listeners, and enabled.</summary>
    public static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T comp = go.GetComponent<T>();
        if (comp == null)
        {
            comp = go.AddComponent<T>();
        }
        comp.duration = duration;
        comp.mFactor = 0f;
        comp.mRun++;
        comp.mBeginFrame = Time.frameCount;
        comp.onFinished.Clear();
        comp.enabled = true;
        return comp;
    }
}

/// <summary>Moves the local position from 'from' to 'to' in a straight line.</summary>
public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    public Vector3 value { get { return transform.localPosition; } set { transform.localPosition = value; } }

    protected override void OnUpdate(float factor)
    {
        value = factor >= 1f ? to : from + (to - from) * factor;
    }

    /// <summary>Tweens go from where it is now to pos over duration seconds; 0 or less jumps there.</summary>
    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
    {
        TweenPosition comp = Begin<TweenPosition>(go, duration);
        comp.from = comp.value;
        comp.to = pos;
        if (duration <= 0f)
        {
            comp.OnUpdate(1f);
            comp.enabled = false;
        }
        return comp;
    }
}

/// <summary>
/// Reveals the UILabel's text a character at a time (charsPerSecond, with extra delays after
/// '.', '!', '?' and new lines); the label holds the revealed part. When all is shown and
/// fadeInTime has passed it runs onFinished with current set to itself.
/// </summary>
[RequireComponent(typeof(UILabel))]
public class TypewriterEffect : MonoBehaviour
{
    public static TypewriterEffect current;

    public int charsPerSecond = 20;
    public float fadeInTime = 0f;
    public float delayOnPeriod = 0f;
    public float delayOnNewLine = 0f;
    public UIScrollView scrollView;
    public bool keepFullDimensions = false;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    string mFullText = string.Empty;
    string mShown;
    int mOffset;
    float mNextChar, mLastChar;
    bool mReset = true;
    bool mActive;

    public bool isActive { get { return mActive; } }

    void OnEnable()
    {
        mReset = true;
        mActive = true;
    }

    /// <summary>Starts revealing again from the first character.</summary>
    public void ResetToBeginning()
    {
        mReset = true;
        mActive = true;
        Update();
    }

    /// <summary>Shows the whole text at once and runs onFinished.</summary>
    public void Finish()
    {
        if (!mActive)
        {
            return;
        }
        if (mReset)
        {
            Capture();
        }
        mOffset = mFullText.Length;
        Show();
        Done();
    }

    // Takes the label's text as the text to reveal, unless it is only what this effect last showed.
    void Capture()
    {
        mReset = false;
        UILabel label = GetComponent<UILabel>();
        if (label != null && label.text != mShown)
        {
            mFullText = label.text;
        }
        mOffset = 0;
        mNextChar = mLastChar = Time.time;
        Show();
    }

    void Show()
    {
        UILabel label = GetComponent<UILabel>();
        mShown = mFullText.Substring(0, mOffset);
        if (label != null)
        {
            label.text = mShown;
        }
    }

    void Done()
    {
        mActive = false;
        TypewriterEffect before = current;
        current = this;
        EventDelegate.Execute(onFinished);
        current = before;
    }

    void Update()
    {
        if (!mActive)
        {
            return;
        }
        if (mReset)
        {
            Capture();
        }
        float now = Time.time;
        int before = mOffset;
        while (mOffset < mFullText.Length && (charsPerSecond <= 0 || mNextChar <= now))
        {
            char ch = mFullText[mOffset++];
            mLastChar = mNextChar;
            float delay = charsPerSecond > 0 ? 1f / charsPerSecond : 0f;
            if (ch == '.' || ch == '!' || ch == '?')
            {
                delay += delayOnPeriod;
            }
            else if (ch == '\n')
            {
                delay += delayOnNewLine;
            }
            mNextChar += delay;
        }
        if (mOffset != before)
        {
            Show();
        }
        if (mOffset >= mFullText.Length && now >= mLastChar + fadeInTime)
        {
            Done();
        }
    }
}
