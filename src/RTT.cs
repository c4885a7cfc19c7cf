using UnityEngine;

/// <summary>Render-to-texture target: the texture a camera draws into for the UI to show.</summary>
public class RTT : MonoBehaviour
{
    public RenderTexture pic;
}

/// <summary>Radial blur camera effect; this port draws nothing, so it has no settings to hold.</summary>
public class RadialBlur : MonoBehaviour
{
}

/// <summary>
/// The resource cache: pooled objects live under an inactive root that Init makes.
/// </summary>
public class ResCacheMan
{
    public static readonly ResCacheMan Instance = new ResCacheMan();

    private GameObject m_root;

    public void Init()
    {
        if (m_root == null)
        {
            m_root = new GameObject("ResCache");
            m_root.SetActive(false);
            Object.DontDestroyOnLoad(m_root);
        }
    }
}
