// Stand-in for Unity's object model (UnityEngine): Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform and RectTransform, with Unity's activation rules, cloning and destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }
    public enum Space { World = 0, Self = 1 }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    public class Object
    {
        public virtual string name { get; set; }
        public HideFlags hideFlags;
        internal bool destroyed;

        /// <summary>As in Unity, a destroyed object compares equal to null.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;

        public static void Destroy(Object obj)
        {
            if (obj != null) Engine.destroyQueue.Add(obj);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var clone = Clone(source, map);
            clone.name = source.name + "(Clone)";
            if (parent != null)
            {
                Engine.roots.Remove(clone);
                clone.transform.parent = parent;
                parent.children.Add(clone.transform);
            }
            foreach (var c in map.Values.OfType<Component>())
                Rebind(c, map);
            Engine.Sync(clone);
            return (T)map[original];
        }

        static GameObject Clone(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { m_Active = source.m_Active };
            map[source] = go;
            go.components.Clear();
            foreach (var c in source.components)
            {
                // MemberwiseClone copies every field, private and non-serialized ones included,
                // whereas Unity's Instantiate copies only serialized fields and leaves the rest at
                // their initial values.
                var cc = (Component)c.MemberwiseClone();
                cc.gameObject = go;
                if (cc is Behaviour b) b.ResetState();
                if (cc is Transform t) { t.children = new List<Transform>(); t.parent = null; }
                go.components.Add(cc);
                map[c] = cc;
            }
            foreach (var child in source.transform.children)
            {
                var cc = Clone(child.gameObject, map);
                Engine.roots.Remove(cc);
                cc.transform.parent = go.transform;
                go.transform.children.Add(cc.transform);
            }
            return go;
        }

        /// <summary>Points fields that reach into the cloned tree at the clones, and gives each
        /// UnityEvent and list its own copy.</summary>
        static void Rebind(Component c, Dictionary<Object, Object> map)
        {
            if (c is Transform) return;
            for (var type = c.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var v = f.GetValue(c);
                    if (v is Object o && map.TryGetValue(o, out var n)) f.SetValue(c, n);
                    else if (v is UnityEventBase e) f.SetValue(c, e.CloneFor(map));
                    else if (v is IList l && v.GetType().IsGenericType) f.SetValue(c, Activator.CreateInstance(v.GetType(), l));
                }
            }
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool m_Active = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Engine.roots.Add(this);
            bool rect = components.Contains(typeof(RectTransform));
            this.components.Add(rect ? new RectTransform() : new Transform());
            this.components[0].gameObject = this;
            foreach (var t in components.Where(t => t != typeof(RectTransform) && t != typeof(Transform)))
                AddComponent(t);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => m_Active;
        public bool activeInHierarchy => m_Active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            m_Active = value;
            Engine.Sync(this);
        }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            Engine.SyncComponent(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault(c => !((Component)(object)c).destroyed);
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;
        internal bool awoken, started, live;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                Engine.SyncComponent(this);
            }
        }

        internal void ResetState() { awoken = started = live = false; }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs to the first yield at once; then resumes once a frame after Update.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine { owner = this, routine = routine };
            if (routine.MoveNext()) Engine.coroutines.Add(co);
            return co;
        }

        public void StopCoroutine(Coroutine routine) => Engine.coroutines.Remove(routine);
    }

    public class Transform : Component
    {
        internal Transform parent_;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        /// <summary>
        /// In Unity, scripts may assign parent to reparent a transform; here the setter is internal
        /// and only stores the field, leaving both children lists and the root list unchanged.
        /// </summary>
        public Transform parent { get => parent_; internal set => parent_ = value; }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            var world = localToWorldMatrix;
            var rotation = this.rotation;
            if (parent_ != null) parent_.children.Remove(this); else Engine.roots.Remove(gameObject);
            parent_ = p;
            if (p != null) p.children.Add(this); else Engine.roots.Add(gameObject);
            // Only position and rotation are kept; localScale stays as it was, whereas Unity also
            // adjusts it to keep the world scale.
            if (worldPositionStays)
            {
                localPosition = (p == null ? world : p.worldToLocalMatrix * world).MultiplyPoint(Vector3.zero);
                this.rotation = rotation;
            }
            Engine.Sync(gameObject);
        }

        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Quaternion rotation
        {
            get => parent_ == null ? localRotation : parent_.rotation * localRotation;
            set => localRotation = parent_ == null ? value : Quaternion.Inverse(parent_.rotation) * value;
        }
        public Vector3 position
        {
            get => localToWorldMatrix.MultiplyPoint(Vector3.zero);
            set => localPosition = parent_ == null ? value : parent_.worldToLocalMatrix.MultiplyPoint(value);
        }
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;
        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(localPosition, localRotation, localScale);
                return parent_ == null ? local : parent_.localToWorldMatrix * local;
            }
        }
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self)
        {
            var q = Quaternion.Euler(xAngle, yAngle, zAngle);
            if (relativeTo == Space.Self) localRotation = localRotation * q;
            else rotation = q * rotation;
        }

        public void Translate(Vector3 translation, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.World) position = position + translation;
            else position = position + rotation * translation;
        }
    }

    /// <summary>A UI transform whose position is in screen pixels (an overlay canvas); its rect is
    /// sizeDelta around a centred pivot.</summary>
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100, 30);
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
    }
}
