// Stand-in for UnityEngine's object model: Object (destroyed objects compare equal to null),
// GameObject with components and active state, Component, Behaviour, and the Transform
// hierarchy with world/local position, rotation and scale. MonoBehaviour messages and the frame
// loop are in Player.cs. Not the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextId = 1;
        int m_id = s_nextId++;
        internal bool m_destroyed;
        string m_name = string.Empty;

        /// <summary>
        /// A destroyed object still reports and accepts its name here, while in Unity touching a
        /// member of a destroyed object throws MissingReferenceException.
        /// </summary>
        public virtual string name { get { return m_name; } set { m_name = value; } }

        static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.m_destroyed; }
        public static implicit operator bool(Object o) { return Alive(o); }
        public static bool operator ==(Object a, Object b)
        {
            bool la = Alive(a), lb = Alive(b);
            if (!la || !lb)
            {
                return !la && !lb;
            }
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return this == (o as Object); }
        public override int GetHashCode() { return m_id; }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (Alive(obj))
            {
                Player.ScheduleDestroy(obj, t);
            }
        }
        public static void DestroyImmediate(Object obj)
        {
            if (Alive(obj))
            {
                obj.DestroyNow();
            }
        }
        internal virtual void DestroyNow() { m_destroyed = true; }
        /// <summary>
        /// This stub does nothing here, while Unity marks the target to survive the next scene
        /// load.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static Object Instantiate(Object original)
        {
            if (original is GameObject)
            {
                // The copy becomes a root object that keeps the original's local position,
                // rotation and scale. So a child at local (1,0,0) under a parent at (5,0,0) gives
                // a clone at world (1,0,0), whereas Unity keeps the original's world position and
                // rotation.
                return ((GameObject)original).Clone(null);
            }
            if (original is Component)
            {
                GameObject go = ((Component)original).gameObject.Clone(null);
                // GetComponent returns the first component of that type on the copy. Instantiating
                // the second of two same-typed components therefore gives back the copy of the
                // first, whereas Unity returns the counterpart of the component passed in.
                return go.GetComponent(original.GetType());
            }
            Object copy = original.CloneAsset();
            copy.name = original.name + "(Clone)";
            return copy;
        }
        internal virtual Object CloneAsset()
        {
            Object o = (Object)MemberwiseClone();
            return o;
        }
        // MemberwiseClone keeps the id field; give a copy its own.
        internal static void Renumber(Object o) { o.m_id = s_nextId++; }
    }

    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
    public enum Space { World = 0, Self = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        readonly Transform m_transform;
        bool m_activeSelf = true;
        internal bool m_isAsset;
        /// <summary>
        /// Any int is stored here, while Unity rejects a layer outside 0 to 31 with an error.
        /// </summary>
        public int layer;
        /// <summary>
        /// Any string is accepted as a tag, and CompareTag is a plain string comparison, while
        /// Unity reports an error for a tag not defined in the project's tag manager.
        /// </summary>
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }
        internal GameObject(string name, bool asset)
        {
            this.name = name;
            m_isAsset = asset;
            m_transform = new Transform();
            m_transform.Attach(this);
            m_components.Add(m_transform);
            if (!asset)
            {
                Player.RegisterRoot(this);
            }
        }

        public Transform transform { get { return m_transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_activeSelf; } }
        public bool activeInHierarchy
        {
            get { return !m_destroyed && !m_isAsset && m_activeSelf && (m_transform.parent == null || m_transform.parent.gameObject.activeInHierarchy); }
        }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public bool CompareTag(string t) { return tag == t; }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            m_activeSelf = value;
            bool now = activeInHierarchy;
            if (was != now)
            {
                Player.HierarchyActivation(this, now);
            }
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type t)
        {
            Component c = (Component)Activator.CreateInstance(t, true);
            c.Attach(this);
            m_components.Add(c);
            foreach (RequireComponent rc in t.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(rc.m_Type0) == null)
                {
                    AddComponent(rc.m_Type0);
                }
            }
            Player.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type t)
        {
            foreach (Component c in m_components)
            {
                if (!c.m_destroyed && t.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }
        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in m_components)
            {
                if (!c.m_destroyed && c is T)
                {
                    list.Add((T)(object)c);
                }
            }
            return list.ToArray();
        }
        public T GetComponentInChildren<T>() where T : Component
        {
            T[] all = GetComponentsInChildren<T>();
            return all.Length > 0 ? all[0] : null;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component
        {
            List<T> list = new List<T>();
            CollectInChildren(this, list, includeInactive);
            return list.ToArray();
        }
        static void CollectInChildren<T>(GameObject go, List<T> list, bool includeInactive) where T : Component
        {
            if (!includeInactive && !go.activeInHierarchy && !go.m_isAsset)
            {
                return;
            }
            list.AddRange(go.GetComponents<T>());
            for (int i = 0; i < go.transform.childCount; ++i)
            {
                CollectInChildren(go.transform.GetChild(i).gameObject, list, includeInactive);
            }
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool found = false;
            foreach (Component c in m_components.ToArray())
            {
                if (c is MonoBehaviour && !c.m_destroyed)
                {
                    found |= Player.Invoke((MonoBehaviour)c, methodName, value);
                }
            }
            if (!found && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        /// <summary>Finds an active object by name, or by path when the name holds '/'.</summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject root in Player.Roots())
            {
                if (!root.activeInHierarchy)
                {
                    continue;
                }
                if (name.IndexOf('/') >= 0)
                {
                    string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                    if (root.name == parts[0])
                    {
                        Transform t = parts.Length > 1 ? root.transform.Find(parts[1]) : root.transform;
                        if (t != null && t.gameObject.activeInHierarchy)
                        {
                            return t.gameObject;
                        }
                    }
                    continue;
                }
                GameObject found = FindByName(root, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
        static GameObject FindByName(GameObject go, string name)
        {
            if (!go.activeInHierarchy)
            {
                return null;
            }
            if (go.name == name)
            {
                return go;
            }
            for (int i = 0; i < go.transform.childCount; ++i)
            {
                GameObject r = FindByName(go.transform.GetChild(i).gameObject, name);
                if (r != null)
                {
                    return r;
                }
            }
            return null;
        }

        internal override void DestroyNow()
        {
            if (m_destroyed)
            {
                return;
            }
            for (int i = m_transform.childCount - 1; i >= 0; --i)
            {
                m_transform.GetChild(i).gameObject.DestroyNow();
            }
            bool active = activeInHierarchy;
            foreach (Component c in m_components.ToArray())
            {
                Player.DestroyComponent(c, active);
            }
            if (m_transform.parent != null)
            {
                m_transform.parent.RemoveChild(m_transform);
            }
            Player.UnregisterRoot(this);
            m_destroyed = true;
        }

        /// <summary>Deep copy of this hierarchy; references inside it point at the copies.</summary>
        internal GameObject Clone(Transform parent)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CloneTree(map);
            foreach (KeyValuePair<Object, Object> p in map)
            {
                if (p.Value is Component && !(p.Value is Transform))
                {
                    Remap((Component)p.Value, map);
                }
            }
            copy.name = name + "(Clone)";
            if (parent != null)
            {
                copy.transform.SetParent(parent, false);
            }
            Player.ActivateClone(copy);
            return copy;
        }

        GameObject CloneTree(Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(name, false);
            go.m_activeSelf = m_activeSelf;
            go.layer = layer;
            go.tag = tag;
            go.m_transform.CopyLocal(m_transform);
            map[this] = go;
            map[m_transform] = go.m_transform;
            foreach (Component c in m_components)
            {
                if (c is Transform || c.m_destroyed)
                {
                    continue;
                }
                Component cc = c.CloneFor(go);
                go.m_components.Add(cc);
                map[c] = cc;
            }
            for (int i = 0; i < m_transform.childCount; ++i)
            {
                GameObject child = m_transform.GetChild(i).gameObject.CloneTree(map);
                Player.UnregisterRoot(child);
                child.m_transform.SetParentRaw(go.m_transform);
            }
            return go;
        }

        static void Remap(Component c, Dictionary<Object, Object> map)
        {
            for (Type t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object v = f.GetValue(c);
                    Object mapped;
                    if (v is Object && map.TryGetValue((Object)v, out mapped))
                    {
                        f.SetValue(c, mapped);
                    }
                    else if (v is IList && v.GetType().IsGenericType && !f.IsInitOnly)
                    {
                        IList copy = (IList)Activator.CreateInstance(v.GetType());
                        foreach (object item in (IList)v)
                        {
                            copy.Add(item is Object && map.TryGetValue((Object)item, out mapped) ? mapped : item);
                        }
                        f.SetValue(c, copy);
                    }
                }
            }
        }
    }

    public class Component : Object
    {
        GameObject m_gameObject;
        internal void Attach(GameObject go) { m_gameObject = go; }
        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject.transform; } }
        public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }
        public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }
        public Renderer renderer { get { return m_gameObject.renderer; } }
        public Animation animation { get { return m_gameObject.animation; } }
        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
        public Component GetComponent(Type t) { return m_gameObject.GetComponent(t); }
        public T GetComponentInChildren<T>() where T : Component { return m_gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            m_gameObject.SendMessage(methodName, value, options);
        }
        /// <summary>
        /// A Transform is marked destroyed here like any other component, while Unity refuses to
        /// destroy a Transform and logs an error instead.
        /// </summary>
        internal override void DestroyNow()
        {
            if (!m_destroyed)
            {
                Player.DestroyComponent(this, m_gameObject.activeInHierarchy);
            }
        }
        internal virtual Component CloneFor(GameObject go)
        {
            // MemberwiseClone copies every field, private and non-serialized ones included, and
            // arrays and readonly lists stay shared with the original because Remap only replaces
            // non-readonly generic lists. Unity's Instantiate copies only serialized fields, gives
            // the clone its own arrays, and leaves other fields at their initial values.
            Component c = (Component)MemberwiseClone();
            Renumber(c);
            c.m_gameObject = go;
            return c;
        }
    }

    public class Behaviour : Component
    {
        bool m_enabled = true;
        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled != value)
                {
                    m_enabled = value;
                    Player.EnabledChanged(this);
                }
            }
        }
    }

    public class Transform : Component, IEnumerable
    {
        Vector3 m_localPosition = Vector3.zero;
        Quaternion m_localRotation = Quaternion.identity;
        Vector3 m_localScale = Vector3.one;
        Transform m_parent;
        readonly List<Transform> m_children = new List<Transform>();

        public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
        public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value; } }
        public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale);
                return m_parent == null ? local : m_parent.localToWorldMatrix * local;
            }
        }
        public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

        public Vector3 position
        {
            get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
            set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
            set { m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale
        {
            get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); }
        }
        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }
        public Vector3 up
        {
            get { return rotation * Vector3.up; }
            set { rotation = Quaternion.FromToRotation(up, value) * rotation; }
        }
        public Vector3 right
        {
            get { return rotation * Vector3.right; }
            set { rotation = Quaternion.FromToRotation(right, value) * rotation; }
        }

        public Vector3 TransformPoint(Vector3 p) { return localToWorldMatrix.MultiplyPoint3x4(p); }
        public Vector3 InverseTransformPoint(Vector3 p) { return worldToLocalMatrix.MultiplyPoint3x4(p); }

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.World)
            {
                rotation = Quaternion.AngleAxis(angle, axis) * rotation;
            }
            else
            {
                m_localRotation = m_localRotation * Quaternion.AngleAxis(angle, axis);
            }
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 d = worldPosition - position;
            if (d != Vector3.zero)
            {
                rotation = Quaternion.LookRotation(d, worldUp);
            }
        }
        public void LookAt(Transform target) { LookAt(target.position); }

        public Transform parent
        {
            get { return m_parent; }
            set { SetParent(value, true); }
        }
        public Transform root { get { return m_parent == null ? this : m_parent.root; } }
        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_parent)
            {
                return;
            }
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            bool was = gameObject.activeInHierarchy;
            SetParentRaw(p);
            if (p == null)
            {
                Player.RegisterRoot(gameObject);
            }
            else
            {
                Player.UnregisterRoot(gameObject);
            }
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                m_localScale = new Vector3(ps.x != 0 ? scale.x / ps.x : 0, ps.y != 0 ? scale.y / ps.y : 0, ps.z != 0 ? scale.z / ps.z : 0);
            }
            bool now = gameObject.activeInHierarchy;
            if (was != now)
            {
                Player.HierarchyActivation(gameObject, now);
            }
        }
        internal void SetParentRaw(Transform p)
        {
            if (m_parent != null)
            {
                m_parent.m_children.Remove(this);
            }
            m_parent = p;
            if (p != null)
            {
                p.m_children.Add(this);
            }
        }
        internal void RemoveChild(Transform t) { m_children.Remove(t); }
        internal void CopyLocal(Transform t)
        {
            m_localPosition = t.m_localPosition;
            m_localRotation = t.m_localRotation;
            m_localScale = t.m_localScale;
        }

        public int childCount { get { return m_children.Count; } }
        public Transform GetChild(int index) { return m_children[index]; }

        /// <summary>Finds a descendant by a '/'-separated path of child names.</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t.m_children)
                {
                    if (c.name == part)
                    {
                        next = c;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                t = next;
            }
            return t;
        }
        public Transform FindChild(string name) { return Find(name); }
        public IEnumerator GetEnumerator() { return m_children.ToArray().GetEnumerator(); }
    }
}
