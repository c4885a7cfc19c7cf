// Stand-in for UnityEngine's rendering-side classes: textures with pixels in memory (PNG/JPG
// through SkiaSharp), materials, meshes, renderers, cameras with real projection maths,
// animation state, terrain, lightmaps, render settings and the immediate-mode GUI calls. Nothing
// is drawn; the screen reads back blank (opaque black). Not the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using SkiaSharp;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode;
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// The depth argument is ignored here; in Unity it sets the bits of the render texture's
        /// depth buffer.
        /// </summary>
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public class Texture2D : Texture
    {
        Color[] m_pixels;
        public TextureFormat format;
        public int mipmapCount = 1;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.format = format;
            mipmapCount = mipmap ? 1 + (int)Math.Floor(Math.Log(Math.Max(Math.Max(width, height), 1), 2)) : 1;
            Resize(width, height);
        }
        void Resize(int w, int h)
        {
            width = w;
            height = h;
            m_pixels = new Color[w * h];
        }

        public Color GetPixel(int x, int y)
        {
            // Out-of-range coordinates are always clamped to the nearest edge here, whatever
            // wrapMode holds. Unity clamps or repeats them by the texture's wrap mode, so with
            // Repeat an x of width reads column 0 there but column width-1 here.
            x = Math.Min(Math.Max(x, 0), width - 1);
            y = Math.Min(Math.Max(y, 0), height - 1);
            return m_pixels[y * width + x];
        }
        public void SetPixel(int x, int y, Color c)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                m_pixels[y * width + x] = c;
            }
        }
        public Color[] GetPixels() { return (Color[])m_pixels.Clone(); }
        public Color[] GetPixels(int x, int y, int w, int h)
        {
            CheckBlock(x, y, w, h);
            Color[] r = new Color[w * h];
            for (int j = 0; j < h; ++j)
            {
                Array.Copy(m_pixels, (y + j) * width + x, r, j * w, w);
            }
            return r;
        }
        public void SetPixels(Color[] colors) { SetPixels(0, 0, width, height, colors); }
        public void SetPixels(int x, int y, int w, int h, Color[] colors)
        {
            CheckBlock(x, y, w, h);
            if (colors.Length != w * h)
            {
                throw new ArgumentException("Array size must be at least width*height");
            }
            for (int j = 0; j < h; ++j)
            {
                Array.Copy(colors, j * w, m_pixels, (y + j) * width + x, w);
            }
        }
        void CheckBlock(int x, int y, int w, int h)
        {
            if (x < 0 || y < 0 || w < 0 || h < 0 || x + w > width || y + h > height)
            {
                throw new ArgumentException("Texture rectangle is out of bounds");
            }
        }
        /// <summary>
        /// Empty here, because the pixels only live in the managed array. In Unity, Apply uploads
        /// the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }

        /// <summary>Copies from the screen, which the stand-in keeps blank (opaque black).</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            for (int j = 0; j < (int)source.height; ++j)
            {
                for (int i = 0; i < (int)source.width; ++i)
                {
                    SetPixel(destX + i, destY + j, Color.black);
                }
            }
        }

        public bool LoadImage(byte[] data)
        {
            using (SKData skdata = SKData.CreateCopy(data))
            using (SKCodec codec = SKCodec.Create(skdata))
            using (SKBitmap bmp = codec == null ? null : SKBitmap.Decode(codec))
            {
                if (bmp == null)
                {
                    return false;
                }
                Resize(bmp.Width, bmp.Height);
                for (int j = 0; j < bmp.Height; ++j)
                {
                    for (int i = 0; i < bmp.Width; ++i)
                    {
                        SKColor c = bmp.GetPixel(i, bmp.Height - 1 - j);
                        m_pixels[j * width + i] = new Color(c.Red / 255f, c.Green / 255f, c.Blue / 255f, c.Alpha / 255f);
                    }
                }
            }
            return true;
        }

        public byte[] EncodeToJPG(int quality = 75) { return Encode(SKEncodedImageFormat.Jpeg, quality); }

        byte[] Encode(SKEncodedImageFormat fmt, int quality)
        {
            using (SKBitmap bmp = new SKBitmap(width, height, SKColorType.Rgba8888, SKAlphaType.Unpremul))
            {
                for (int j = 0; j < height; ++j)
                {
                    for (int i = 0; i < width; ++i)
                    {
                        Color c = m_pixels[j * width + i];
                        bmp.SetPixel(i, height - 1 - j, new SKColor(Byte(c.r), Byte(c.g), Byte(c.b), Byte(c.a)));
                    }
                }
                using (SKData d = bmp.Encode(fmt, quality))
                {
                    return d.ToArray();
                }
            }
        }
        static byte Byte(float f) { return (byte)Math.Round(Mathf.Clamp01(f) * 255f); }
        internal override Object CloneAsset()
        {
            Texture2D t = (Texture2D)base.CloneAsset();
            t.m_pixels = (Color[])m_pixels.Clone();
            return t;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;
    }

    public class Font : Object
    {
        public int fontSize = 16;
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always gives a new Shader with the asked-for name, even when no shader has that name.
        /// Unity's Shader.Find returns null when it finds none.
        /// </summary>
        public static Shader Find(string name) { Shader s = new Shader(); s.name = name; return s; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();
        public Shader shader;
        public Color color = Color.white;
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            color = source.color;
            m_textures = new Dictionary<string, Texture>(source.m_textures);
            name = source.name;
        }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public void SetTexture(string propertyName, Texture tex) { m_textures[propertyName] = tex; }
        public Texture GetTexture(string propertyName)
        {
            Texture t;
            return m_textures.TryGetValue(propertyName, out t) ? t : null;
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public Vector2[] uv = new Vector2[0];
        public Vector2[] uv2 = new Vector2[0];
        public void Clear()
        {
            vertices = new Vector3[0];
            triangles = new int[0];
            uv = new Vector2[0];
            uv2 = new Vector2[0];
        }
        internal override Object CloneAsset()
        {
            Mesh m = (Mesh)base.CloneAsset();
            m.vertices = (Vector3[])vertices.Clone();
            m.triangles = (int[])triangles.Clone();
            m.uv = (Vector2[])uv.Clone();
            m.uv2 = (Vector2[])uv2.Clone();
            return m;
        }
    }

    public class MeshFilter : Component
    {
        Mesh m_mesh;
        bool m_instanced;
        public Mesh sharedMesh { get { return m_mesh; } set { m_mesh = value; m_instanced = false; } }
        /// <summary>This object's own mesh: a copy of the shared mesh made on first use.</summary>
        public Mesh mesh
        {
            get
            {
                if (!m_instanced)
                {
                    m_mesh = m_mesh == null ? new Mesh() : (Mesh)Instantiate(m_mesh);
                    m_instanced = true;
                }
                return m_mesh;
            }
            set { m_mesh = value; m_instanced = true; }
        }
    }

    public class Renderer : Component
    {
        Material m_material;
        bool m_instanced;
        public bool enabled = true;
        public Material sharedMaterial { get { return m_material; } set { m_material = value; m_instanced = false; } }
        public Material material
        {
            get
            {
                if (!m_instanced && m_material != null)
                {
                    m_material = new Material(m_material);
                    m_instanced = true;
                }
                return m_material;
            }
            set { m_material = value; m_instanced = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public int cullingMask = -1;
        public float depth;
        Rect m_rect = new Rect(0, 0, 1, 1);

        public static Camera main
        {
            get
            {
                foreach (Camera c in allCameras)
                {
                    if (c.gameObject.CompareTag("MainCamera"))
                    {
                        return c;
                    }
                }
                return null;
            }
        }
        public static Camera[] allCameras
        {
            get
            {
                List<Camera> list = new List<Camera>();
                foreach (GameObject root in Player.Roots())
                {
                    foreach (Camera c in root.GetComponentsInChildren<Camera>())
                    {
                        if (c.enabled)
                        {
                            list.Add(c);
                        }
                    }
                }
                return list.ToArray();
            }
        }

        public Rect rect { get { return m_rect; } set { m_rect = value; } }
        public Rect pixelRect
        {
            get { return new Rect(m_rect.x * Screen.width, m_rect.y * Screen.height, m_rect.width * Screen.width, m_rect.height * Screen.height); }
        }
        public float aspect { get { Rect r = pixelRect; return r.height > 0 ? r.width / r.height : 1f; } }

        // Half extents of the view at distance 1 (perspective) or of the view volume (orthographic).
        Vector2 HalfSize()
        {
            float h = orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(h * aspect, h);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            Vector2 half = HalfSize();
            float d = orthographic ? 1f : local.z;
            Rect r = pixelRect;
            float nx = d != 0 ? local.x / (d * half.x) : 0f;
            float ny = d != 0 ? local.y / (d * half.y) : 0f;
            return new Vector3(r.x + (nx + 1f) * 0.5f * r.width, r.y + (ny + 1f) * 0.5f * r.height, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Rect r = pixelRect;
            Vector2 half = HalfSize();
            float nx = (p.x - r.x) / r.width * 2f - 1f, ny = (p.y - r.y) / r.height * 2f - 1f;
            float d = orthographic ? 1f : p.z;
            Vector3 local = new Vector3(nx * half.x * d, ny * half.y * d, p.z);
            return transform.position + transform.rotation * local;
        }

        public Ray ScreenPointToRay(Vector3 p)
        {
            if (orthographic)
            {
                Vector3 o = ScreenToWorldPoint(new Vector3(p.x, p.y, 0f));
                return new Ray(o, transform.forward);
            }
            Vector3 far = ScreenToWorldPoint(new Vector3(p.x, p.y, 1f));
            return new Ray(transform.position, far - transform.position);
        }
    }

    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public class AnimationClip : Object
    {
        public float length = 1f;
    }

    public class AnimationState
    {
        public string name;
        public int layer;
        public float speed = 1f;
        public bool enabled;
        internal AnimationClip m_clip;
        internal float m_startTime;
        public float length { get { return m_clip.length; } }
        public float time { get { return enabled ? Time.time - m_startTime : 0f; } }
    }

    /// <summary>Holds named clips; a played clip counts as playing until its length has passed.</summary>
    public class Animation : Behaviour, IEnumerable
    {
        readonly Dictionary<string, AnimationState> m_states = new Dictionary<string, AnimationState>();

        public AnimationState this[string name]
        {
            get { AnimationState s; return m_states.TryGetValue(name, out s) ? s : null; }
        }
        public void AddClip(AnimationClip clip, string newName)
        {
            AnimationState s = new AnimationState();
            s.name = newName;
            s.m_clip = clip;
            m_states[newName] = s;
        }
        public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
        {
            AnimationState s = this[animation];
            if (s == null)
            {
                return false;
            }
            foreach (AnimationState o in m_states.Values)
            {
                if (mode == PlayMode.StopAll || o.layer == s.layer)
                {
                    o.enabled = false;
                }
            }
            s.enabled = true;
            s.m_startTime = Time.time;
            return true;
        }
        public void Stop()
        {
            foreach (AnimationState s in m_states.Values)
            {
                s.enabled = false;
            }
        }
        public bool IsPlaying(string name)
        {
            AnimationState s = this[name];
            return s != null && s.enabled && s.time < s.length;
        }
        public bool isPlaying
        {
            get
            {
                foreach (AnimationState s in m_states.Values)
                {
                    if (s.enabled && s.time < s.length)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        public IEnumerator GetEnumerator() { return m_states.Values.GetEnumerator(); }
    }

    /// <summary>A flat terrain at its object's height; the last one made is the active one.</summary>
    public class Terrain : Behaviour
    {
        static readonly List<Terrain> s_all = new List<Terrain>();
        public float heightmapPixelError = 5f;
        public Terrain() { s_all.Add(this); }
        public static Terrain activeTerrain
        {
            get
            {
                for (int i = s_all.Count - 1; i >= 0; --i)
                {
                    if (s_all[i] && s_all[i].enabled && s_all[i].gameObject.activeInHierarchy)
                    {
                        return s_all[i];
                    }
                }
                return null;
            }
        }
        /// <summary>Height above the terrain's own position; flat, so always 0.</summary>
        public float SampleHeight(Vector3 worldPosition) { return 0f; }
    }

    public class LightmapData
    {
        public Texture2D lightmapFar;
        public Texture2D lightmapNear;
    }

    public static class LightmapSettings
    {
        public static LightmapData[] lightmaps = new LightmapData[0];
    }

    public sealed class RenderSettings : Object
    {
        public static bool fog;
        public static Color fogColor = Color.clear;
        public static float fogDensity, fogStartDistance, fogEndDistance = 300f;
        public static FogMode fogMode = FogMode.ExponentialSquared;
        public static Color ambientLight = Color.black;
        public static float haloStrength, flareStrength, flareFadeSpeed = 3f;
        public static Material skybox;
    }

    public enum EventType { MouseDown = 0, MouseUp = 1, KeyDown = 4, KeyUp = 5, Repaint = 7, Layout = 8 }

    public class Event
    {
        public EventType type;
        public Event(EventType type) { this.type = type; }
        public static Event current = new Event(EventType.Layout);
    }

    public class GUIStyle
    {
        public int fontSize;
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle();
    }

    /// <summary>Immediate-mode GUI calls; nothing is drawn.</summary>
    public static class GUI
    {
        public static GUISkin skin = new GUISkin();
        public static Color contentColor = Color.white;
        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
    }

    public static class Graphics
    {
        public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder, Color color) { }
    }

    public static class Gizmos
    {
        public static Color color = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}

namespace UnityEngine
{
    /// <summary>Raw bytes of a data file.</summary>
    public class TextAsset : Object
    {
        public byte[] bytes;
        public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
    }

    /// <summary>
    /// Asset bundles in the stand-in's plain form: a PNG/JPG file is a bundle holding a Texture2D,
    /// a text file starting "#prefab" a GameObject (the Resources prefab format), anything else a
    /// TextAsset.
    /// </summary>
    public class AssetBundle : Object
    {
        public Object mainAsset;

        public static AssetBundle CreateFromMemoryImmediate(byte[] binary)
        {
            AssetBundle b = new AssetBundle();
            Texture2D tex = new Texture2D(2, 2);
            if (tex.LoadImage(binary))
            {
                b.mainAsset = tex;
            }
            else if (System.Text.Encoding.UTF8.GetString(binary).StartsWith("#prefab"))
            {
                b.mainAsset = Resources.ParsePrefab("bundle", System.Text.Encoding.UTF8.GetString(binary).Split('\n'));
            }
            else
            {
                TextAsset t = new TextAsset();
                t.bytes = binary;
                b.mainAsset = t;
            }
            return b;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects && mainAsset)
            {
                Destroy(mainAsset);
            }
        }
    }
}
