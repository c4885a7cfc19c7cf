// Stand-in for UnityEngine's physics queries. There is no physics world beyond one rule: a ray
// cast hits the triangles of enabled mesh colliders (point, normal, distance, uv and uv2
// interpolated); sphere casts and every other cast hit nothing. Layers are named on first use.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly List<string> s_names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        public int value;

        /// <summary>Built-in layers keep their numbers; other names get the next free layer from 8.</summary>
        public static int NameToLayer(string name)
        {
            // Unity returns -1 for a name missing from the project's layer settings instead of
            // creating a layer.
            int i = s_names.IndexOf(name);
            if (i < 0)
            {
                while (s_names.Count < 8)
                {
                    s_names.Add(string.Empty);
                }
                s_names.Add(name);
                i = s_names.Count - 1;
            }
            return i;
        }
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                mask |= 1 << NameToLayer(n);
            }
            return mask;
        }
        public static implicit operator int(LayerMask m) { return m.value; }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
        public Vector2 textureCoord;
        public Vector2 textureCoord2;
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public virtual bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
        {
            hit = new RaycastHit();
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;

        /// <summary>
        /// Triangles are hit from either side here, while Unity's physics queries skip mesh back
        /// faces unless Physics.queriesHitBackfaces is on.
        /// </summary>
        public override bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
        {
            hit = new RaycastHit();
            if (sharedMesh == null)
            {
                return false;
            }
            Vector3[] v = sharedMesh.vertices;
            int[] tri = sharedMesh.triangles;
            Matrix4x4 m = transform.localToWorldMatrix;
            bool found = false;
            for (int i = 0; i + 2 < tri.Length; i += 3)
            {
                Vector3 a = m.MultiplyPoint3x4(v[tri[i]]), b = m.MultiplyPoint3x4(v[tri[i + 1]]), c = m.MultiplyPoint3x4(v[tri[i + 2]]);
                float t, u, w;
                if (!Intersect(ray, a, b, c, out t, out u, out w) || t > maxDistance || (found && t >= hit.distance))
                {
                    continue;
                }
                found = true;
                hit.distance = t;
                hit.point = ray.GetPoint(t);
                hit.normal = Vector3.Normalize(Vector3.Cross(b - a, c - a));
                hit.collider = this;
                hit.textureCoord = Interpolate(sharedMesh.uv, tri, i, u, w);
                hit.textureCoord2 = Interpolate(sharedMesh.uv2.Length > 0 ? sharedMesh.uv2 : sharedMesh.uv, tri, i, u, w);
            }
            return found;
        }

        static Vector2 Interpolate(Vector2[] uv, int[] tri, int i, float u, float w)
        {
            if (uv.Length == 0)
            {
                return Vector2.zero;
            }
            return uv[tri[i]] * (1f - u - w) + uv[tri[i + 1]] * u + uv[tri[i + 2]] * w;
        }

        // Moller-Trumbore, both faces.
        static bool Intersect(Ray ray, Vector3 a, Vector3 b, Vector3 c, out float t, out float u, out float w)
        {
            t = u = w = 0f;
            Vector3 e1 = b - a, e2 = c - a;
            Vector3 p = Vector3.Cross(ray.direction, e2);
            float det = Vector3.Dot(e1, p);
            if (Math.Abs(det) < 1E-8f)
            {
                return false;
            }
            float inv = 1f / det;
            Vector3 s = ray.origin - a;
            u = Vector3.Dot(s, p) * inv;
            if (u < 0f || u > 1f)
            {
                return false;
            }
            Vector3 q = Vector3.Cross(s, e1);
            w = Vector3.Dot(ray.direction, q) * inv;
            if (w < 0f || u + w > 1f)
            {
                return false;
            }
            t = Vector3.Dot(e2, q) * inv;
            return t >= 0f;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        public static bool Raycast(Ray ray, out RaycastHit hit)
        {
            return Raycast(ray.origin, ray.direction, out hit, float.PositiveInfinity, DefaultRaycastLayers);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = new RaycastHit();
            Ray ray = new Ray(origin, direction);
            bool found = false;
            foreach (GameObject root in Player.Roots())
            {
                foreach (Collider c in root.GetComponentsInChildren<Collider>())
                {
                    RaycastHit h;
                    if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && c.Raycast(ray, out h, maxDistance) && (!found || h.distance < hit.distance))
                    {
                        hit = h;
                        found = true;
                    }
                }
            }
            return found;
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = new RaycastHit();
            return false;
        }
    }
}
