// Stand-in for add-ons to NGUI (the Unity UI toolkit) that the game uses: the HTML text widget
// (NGUIHTML, laid out by counting visible characters), the HUD text that lists its entries while
// they last, and the joystick whose value the game reads. They hold state and do only what the
// callers need; nothing is drawn. Not the add-ons themselves.
using System;
using System.Collections.Generic;
using System.Globalization;
using HTMLEngine;
using UnityEngine;

/// <summary>
/// An HTML text widget laid out on one line: each visible character (tags left out, an entity
/// such as &amp;lt; counting as one) is half the font size wide, and the line is the font size high.
/// </summary>
public class NGUIHTML : UIWidget
{
    public Font defaultFont = MakeFont(20);
    string mHtml = string.Empty;
    bool mDirty = true;

    public string html
    {
        get { return mHtml; }
        set { mHtml = value ?? string.Empty; mDirty = true; }
    }

    static Font MakeFont(int size)
    {
        Font f = new Font();
        f.name = "NGUIHTML default";
        f.fontSize = size;
        return f;
    }

    /// <summary>Lays the text out now, setting width and height.</summary>
    public void ForceUpdate()
    {
        mDirty = false;
        int fontSize = defaultFont != null ? defaultFont.fontSize : 20;
        mWidth = Mathf.CeilToInt(VisibleLength(mHtml) * fontSize * 0.5f);
        mHeight = fontSize;
    }

    void LateUpdate()
    {
        if (mDirty)
        {
            ForceUpdate();
        }
    }

    static int VisibleLength(string html)
    {
        int n = 0;
        for (int i = 0; i < html.Length; ++i)
        {
            char c = html[i];
            if (c == '<')
            {
                int end = html.IndexOf('>', i + 1);
                if (end < 0)
                {
                    HtEngine.Log(HtLogLevel.Warning, "Unclosed tag in: " + html);
                    return n + html.Length - i;
                }
                i = end;
                continue;
            }
            if (c == '&')
            {
                int end = html.IndexOf(';', i + 1);
                if (end > i + 1 && end - i <= 10 && IsEntityName(html, i + 1, end))
                {
                    i = end;
                }
            }
            ++n;
        }
        return n;
    }

    static bool IsEntityName(string s, int from, int to)
    {
        for (int i = from; i < to; ++i)
        {
            if (!char.IsLetterOrDigit(s[i]) && !(i == from && s[i] == '#'))
            {
                return false;
            }
        }
        return true;
    }
}

/// <summary>Floating text over an object: each entry is listed until its stay time has passed.</summary>
public class HUDText : MonoBehaviour
{
    class Entry
    {
        public string text;
        public Color color;
        public float end;
    }

    public Font trueTypeFont;
    List<Entry> mEntries = new List<Entry>();

    public void Add(object obj, Color c, float stayDuration)
    {
        Entry e = new Entry();
        e.text = Convert.ToString(obj, CultureInfo.InvariantCulture) ?? string.Empty;
        e.color = c;
        e.end = Time.time + stayDuration;
        mEntries.Add(e);
    }

    /// <summary>The texts still showing, oldest first.</summary>
    public List<string> visibleTexts
    {
        get
        {
            List<string> list = new List<string>();
            foreach (Entry e in mEntries)
            {
                if (Time.time <= e.end)
                {
                    list.Add(e.text);
                }
            }
            return list;
        }
    }

    void Update()
    {
        mEntries.RemoveAll(delegate(Entry e) { return Time.time > e.end; });
    }
}

/// <summary>The on-screen stick: JoyStickValue is the direction its owner sets.</summary>
public class UIJoystick : MonoBehaviour
{
    public Vector3 JoyStickValue;
}
