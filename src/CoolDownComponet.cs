/*
 * Drives a radial cooldown sprite from the cooldown entry that the time manager returns for
 * CDIndex, refreshing it on Start, on every enable and on every frame. Refresh forces the sprite
 * to a 360-degree filled type and sets fillAmount to the remaining or the elapsed share. While
 * time remains it tints the optional GraySprite dark, and once none remains it tints it white; in
 * forward mode it also hides its own GameObject.
 */
using UnityEngine;

/// <summary>
/// 技能的CD表现.
/// </summary>
[RequireComponent(typeof(UISprite))]
public class CoolDownComponet : MonoBehaviour {
        
    public int CDIndex { private get; set; }    //CDItem的ID
    public UISprite GraySprite { private get; set; }    //置灰时的sprite
    public bool IsForward                       //true为从满到空/false为从空到满
    {
        get { return _isForward; }
        set { _isForward = value; }
    }

    private ECTimeManager _TimeMgr;
    private UISprite _sprite;
    private bool _isForward = true;

    private void Start()
    {
        _TimeMgr = ECGame.Instance.TimeMgr;
        _sprite = this.gameObject.GetComponent<UISprite>();
        Refresh();
    }

    /// <summary>
    /// OnEnable runs again each time the object is shown after Refresh hid it, so the fill is
    /// correct on the first visible frame.
    /// </summary>
    private void OnEnable()
    {
        _TimeMgr = ECGame.Instance.TimeMgr;
        _sprite = this.gameObject.GetComponent<UISprite>();
        Refresh();
    }

	private void Update()
	{
        Refresh();
	}

    private void Refresh()
    {
        // Nothing is drawn until both references exist.
        if (_TimeMgr == null || _sprite == null)
            return;

        if (_sprite.type != UISprite.Type.Filled)
            _sprite.type = UISprite.Type.Filled;
        if (_sprite.fillDirection != UISprite.FillDirection.Radial360)
            _sprite.fillDirection = UISprite.FillDirection.Radial360;
        CoolDownItem item = _TimeMgr.GetCoolDownData(CDIndex);
        bool isFull = true;
        // A missing item, or a CurTime of zero or less, counts as full.
        if (item != null)
        {
            if (item.CurTime > 0)
            {
                // Forward fill is the remaining share CurTime/MaxTime; backward fill is the
                // elapsed share.
                if (_isForward)
                    _sprite.fillAmount = item.CurTime / item.MaxTime;
                else
                    _sprite.fillAmount = ((item.MaxTime - item.CurTime) / item.MaxTime);
				
                isFull = false;
            }
        }
               
        if (!isFull)
        {
            if (GraySprite != null)
            {
                // 110/255 gives a grey of about 0.43 in all three channels, and alpha stays at 1.
                float setColor = (110f/255f);
                GraySprite.color = new Color(setColor, setColor, setColor);
            }
        }
        else
        {
            if (GraySprite != null)
            {
                GraySprite.color = new Color(1, 1, 1);
            }
            // Backward mode stays visible when full. Forward mode deactivates itself, so Update
            // stops until something enables it again.
            if (_isForward)
            {
                this.gameObject.SetActive(false);
            }
        }
    }
}
