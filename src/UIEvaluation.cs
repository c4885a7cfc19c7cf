/*
 * When the static evaluation mode is on at Start, activates or deactivates each listed object by
 * show, or this object when none are listed, and moves it to layer 5 or 31 to match.
 */
using UnityEngine;

/// <summary>
/// 测评模式的显示或隐藏功能UI设定
/// </summary>
public class UIEvaluation : MonoBehaviour
{
    /// <summary>
    /// Static, so every instance shares it, and it must be set before an instance's Start runs to
    /// affect that instance.
    /// </summary>
    private static bool m_EvaluationMode = false;
	public bool show = false;
    public GameObject[] objects;
    public static bool EvaluationMode
    {
        get { return m_EvaluationMode; }
        set { m_EvaluationMode = value; }
    }

    void Start()
    {
        if (m_EvaluationMode)
        {
            if (objects != null && objects.Length > 0)
            {
                foreach (GameObject obj in objects)
                {
                    if (obj != null)
                    {
                        SetObjectShow(obj, show);
                    }
                }
            }
            else
            {
                SetObjectShow(gameObject, show);
            }
        }
    }

    private void SetObjectShow(GameObject obj, bool bShow)
    {
        obj.SetActive(bShow);
        if (bShow)
        {
            obj.layer = 5;
        }
        else
        {
            obj.layer = 31;
        }
    }
}
