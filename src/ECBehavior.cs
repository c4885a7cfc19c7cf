/*
 * Base for per-frame behaviors: a subclass sets m_Type in its constructor and moves its ECObj
 * component in Tick, and ECBehaviorCache pools finished instances under that type.
 */
using System;

public abstract class ECBehavior
{
    /// <summary>
    /// ECBehaviorCache indexes its pools by this value.
    /// </summary>
    protected BehaviorType m_Type = BehaviorType.Invalid;
    protected bool m_valid = true;
    protected ECObjectComponent m_ECObj = null;
    protected OnBehaviorFinsh m_onFinish = null;
    protected BehaviorSubType m_eSubType = BehaviorSubType.None;
    protected FlyUpDown m_eFlyUpDown = FlyUpDown.None;
    /// <summary>
    /// In the subclasses shown, Tick returns true once the behavior has ended.
    /// </summary>
    public abstract bool Tick(float dt);

    protected ECBehavior()
    {
    }

    public virtual ECObjectComponent ECObj
    {
        set { m_ECObj = value; }
        get { return m_ECObj; }
    }

    public BehaviorType Type
    {
        get { return m_Type; }
    }

    public OnBehaviorFinsh OnFinish
    {
        get { return m_onFinish; }
    }

    public bool IsValid
    {
        set { m_valid = value; }
        get { return m_valid; }
    }

    public BehaviorSubType SubType
    {
        set { m_eSubType = value; }
        get { return m_eSubType; }
    }

    public virtual void OnRemoved(bool replace)
    {
    }

    public virtual void DragToDestPos()
    {
    }
}
