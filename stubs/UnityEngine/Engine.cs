// Stand-in for the Unity engine's object model and frame loop (UnityEngine), written from
// what the mod calls. It is not the engine: it keeps the objects, their components and
// transform hierarchy, and calls the components' messages. Two calls exist only here:
//   Engine.Frame(deltaTime)  runs one frame: the clocks advance (fixed steps of 0.02 s move
//                            non-kinematic rigidbodies), then Update, coroutines, LateUpdate,
//                            OnGUI, and the Destroys that are due;
//   Engine.Reset()           clears the scene and the clocks, so runs start alike.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }

    // Marks a non-public field that Instantiate copies like a public one.
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public static class Engine
    {
        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<Coroutine> s_routines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, double>> s_destroys = new List<KeyValuePair<Object, double>>();
        static readonly Dictionary<string, MethodInfo> s_messages = new Dictionary<string, MethodInfo>();
        static double s_time, s_fixedTime;
        static int s_frame;
        public const float FixedStep = 0.02f;

        public static void Frame(float deltaTime)
        {
            s_frame++;
            s_time += deltaTime;
            Time.deltaTime = deltaTime;
            Time.time = (float)s_time;
            while (s_fixedTime + FixedStep <= s_time + 1e-7)
            {
                s_fixedTime += FixedStep;
                Time.fixedTime = (float)s_fixedTime;
                foreach (Rigidbody rb in Object.FindObjectsOfType<Rigidbody>()) rb.Step(FixedStep);
            }
            Input.BeginFrame();
            // Each frame sends only Update, LateUpdate and OnGUI, and activation changes send only
            // Awake and OnDisable. Unlike Unity, this stub never sends Start, OnEnable,
            // FixedUpdate or OnDestroy, and its fixed steps only move rigidbodies.
            SendAll("Update");
            foreach (Coroutine c in s_routines.ToArray())
            {
                if (c.m_done || c.m_owner == null || !c.m_owner.gameObject.activeInHierarchy) s_routines.Remove(c);
                else if (c.m_frame < s_frame && s_time >= c.m_resumeAt) Step(c);
            }
            SendAll("LateUpdate");
            GUI.BeginPass();
            SendAll("OnGUI");
            foreach (KeyValuePair<Object, double> d in s_destroys.ToArray())
            {
                if (d.Value > s_time + 1e-7) continue;
                s_destroys.Remove(d);
                DestroyNow(d.Key);
            }
        }

        public static void Reset()
        {
            foreach (GameObject go in s_objects.ToArray()) MarkDestroyed(go);
            s_routines.Clear();
            s_destroys.Clear();
            s_time = s_fixedTime = 0;
            s_frame = 0;
            Time.time = Time.deltaTime = Time.fixedTime = 0f;
            Random.InitState(0);
            Input.Clear();
            GUI.Clear();
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        static void SendAll(string message)
        {
            foreach (GameObject go in s_objects.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.m_components.ToArray())
                    if (c.m_awoken && !c.m_destroyed && (!(c is Behaviour b) || b.enabled)) Send(c, message);
            }
        }

        // Calls the message method of the most derived class that declares one, whatever
        // its access, as the engine does.
        internal static void Send(Component c, string message)
        {
            Type type = c.GetType();
            string key = type.FullName + "." + message;
            if (!s_messages.TryGetValue(key, out MethodInfo m))
            {
                for (Type t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                s_messages[key] = m;
            }
            if (m == null) return;
            try { m.Invoke(c, null); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }

        // Awake for every component under an object that has just become active.
        internal static void Awaken(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.m_components.ToArray())
                if (!c.m_awoken && !c.m_destroyed) { c.m_awoken = true; Send(c, "Awake"); }
            foreach (Transform child in go.transform.m_children.ToArray()) Awaken(child.gameObject);
        }

        // OnDisable for an enabled behaviour that has had its Awake, on an active object.
        internal static void SendOnDisable(Component c)
        {
            if (c is Behaviour b && b.enabled && c.m_awoken && c.gameObject.activeInHierarchy) Send(c, "OnDisable");
        }

        // OnDisable for every enabled behaviour under an object that is about to be inactive.
        internal static void Disable(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray()) SendOnDisable(c);
            foreach (Transform child in go.transform.m_children.ToArray())
                if (child.gameObject.activeSelf) Disable(child.gameObject);
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_destroys.Add(new KeyValuePair<Object, double>(obj, s_time + delay));
        }

        static void DestroyNow(Object obj)
        {
            if (obj.m_destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Disable(go);
                go.transform.Detach();
                MarkDestroyed(go);
            }
            else if (obj is Component c)
            {
                SendOnDisable(c);
                c.gameObject.m_components.Remove(c);
                c.m_destroyed = true;
            }
            else obj.m_destroyed = true;
        }

        static void MarkDestroyed(GameObject go)
        {
            go.m_destroyed = true;
            s_objects.Remove(go);
            foreach (Component c in go.m_components) c.m_destroyed = true;
            foreach (Transform child in go.transform.m_children) MarkDestroyed(child.gameObject);
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { m_owner = owner, m_routine = routine };
            s_routines.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            c.m_frame = s_frame;
            if (!c.m_routine.MoveNext()) { c.m_done = true; return; }
            // Any yielded value other than WaitForSeconds resumes on the next frame in this stub,
            // including a nested IEnumerator or Coroutine. Unity would wait for such a nested
            // routine to finish.
            WaitForSeconds wait = c.m_routine.Current as WaitForSeconds;
            c.m_resumeAt = s_time + (wait != null ? wait.m_seconds : 0f);
        }

        // Instantiate: copies the object, its children and their components. Public and
        // [SerializeField] fields are copied (references into the copied hierarchy point at
        // the copies, lists are new lists); everything else starts fresh, as in a new object.
        internal static GameObject Clone(GameObject original, Vector3 position, Quaternion rotation)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<Component> pairs = new List<Component>();
            GameObject copy = CloneTree(original, null, map, pairs);
            copy.name = original.name + "(Clone)";
            foreach (Component c in pairs) CopyFields(c, (Component)map[c], map);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            Awaken(copy);
            return copy;
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<Component> pairs)
        {
            GameObject go = new GameObject(src.name) { tag = src.tag, layer = src.layer };
            go.m_activeSelf = src.m_activeSelf;
            map[src] = go;
            map[src.transform] = go.transform;
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            foreach (Component c in src.m_components)
            {
                if (c is Transform) continue;
                Component cc = (Component)Activator.CreateInstance(c.GetType());
                cc.gameObject = go;
                go.m_components.Add(cc);
                map[c] = cc;
                pairs.Add(c);
            }
            foreach (Transform child in src.transform.m_children) CloneTree(child.gameObject, go.transform, map, pairs);
            return go;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = (f.IsPublic && !f.IsDefined(typeof(NonSerializedAttribute), false)) || f.IsDefined(typeof(SerializeField), false);
                    if (serialized && !f.IsInitOnly) f.SetValue(to, Remap(f.GetValue(from), map));
                }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return o != null && map.TryGetValue(o, out Object c) ? c : value;
            if (value is Array a)
            {
                Array na = (Array)a.Clone();
                for (int i = 0; i < na.Length; i++) na.SetValue(Remap(na.GetValue(i), map), i);
                return na;
            }
            if (value is IList l && value.GetType().IsGenericType)
            {
                IList nl = (IList)Activator.CreateInstance(value.GetType());
                foreach (object e in l) nl.Add(Remap(e, map));
                return nl;
            }
            // Here any other value is shared by reference between original and copy, including an
            // instance of a plain [Serializable] class. Unity's Instantiate gives the copy its own
            // instance of such a field.
            return value;
        }
    }

    public static class Time
    {
        public static float time, deltaTime, fixedTime;
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
    }

    public class Object
    {
        internal bool m_destroyed;

        public virtual string name { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.m_destroyed;
            bool bNull = (object)b == null || b.m_destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return o != null; }
        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override int GetHashCode() { return base.GetHashCode(); }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            // Only a GameObject can be passed here: a component fails the cast. Unity would
            // instead copy the component's whole object and return the copied component.
            return (T)(Object)Engine.Clone((GameObject)(Object)original, position, rotation);
        }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (obj != null) Engine.ScheduleDestroy(obj, t);
        }

        /// <summary>
        /// Empty in this stub, where Unity moves the object to a scene kept across loads. Here the
        /// object stays with the rest, and Engine.Reset destroys it too.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T[] FindObjectsOfType<T>() where T : Component
        {
            List<T> found = new List<T>();
            foreach (GameObject go in Engine.s_objects)
                if (go.activeInHierarchy) foreach (Component c in go.m_components) if (c is T t) found.Add(t);
            return found.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        public string tag = "Untagged";
        public int layer;

        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this, m_awoken = true };
            m_components.Add(transform);
            Engine.s_objects.Add(this);
        }

        public bool activeSelf { get { return m_activeSelf; } }

        public bool activeInHierarchy
        {
            get { return !m_destroyed && m_activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (value == m_activeSelf) return;
            bool was = activeInHierarchy;
            if (!value && was) Engine.Disable(this);
            m_activeSelf = value;
            if (!was) Engine.Awaken(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { gameObject = this };
            m_components.Add(c);
            // The engine adds the components a component requires, as a particle system's renderer.
            if (c is ParticleSystem && GetComponent<ParticleSystemRenderer>() == null) AddComponent<ParticleSystemRenderer>();
            if (activeInHierarchy) { c.m_awoken = true; Engine.Send(c, "Awake"); }
            return c;
        }

        public T GetComponent<T>() where T : class
        {
            foreach (Component c in m_components) if (c is T t) return t;
            return null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class
        {
            List<T> found = new List<T>();
            Collect(this, found, includeInactive);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, List<T> found, bool includeInactive) where T : class
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (Component c in go.m_components) if (c is T t) found.Add(t);
            foreach (Transform child in go.transform.m_children) Collect(child.gameObject, found, includeInactive);
        }
    }

    public class Component : Object
    {
        internal bool m_awoken;

        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public string tag { get { return gameObject.tag; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        internal T GetComponentInParent<T>() where T : class
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (t.GetComponent<T>() is T found) return found;
            return null;
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                // Setting true sends no OnEnable here, unlike Unity.
                if (!value) Engine.SendOnDisable(this);
                m_enabled = value;
            }
        }

    }

    public sealed class Coroutine
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
        internal double m_resumeAt;
        internal int m_frame;
        internal bool m_done;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.Start(this, routine); }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.m_done = true;
        }
    }

    public sealed class Transform : Component
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get { return m_parent; } }

        public Vector3 position
        {
            get { return m_parent == null ? localPosition : m_parent.TransformPoint(localPosition); }
            set { localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_parent == null ? localRotation : m_parent.rotation * localRotation; }
            set { localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 lossyScale { get { return m_parent == null ? localScale : Vector3.Scale(m_parent.lossyScale, localScale); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }

        public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale;
            Vector3 l = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(l.x / s.x, l.y / s.y, l.z / s.z);
        }

        public void SetParent(Transform parent) { SetParent(parent, true); }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 p = position, s = lossyScale;
            Quaternion r = rotation;
            bool was = gameObject.activeInHierarchy;
            bool now = gameObject.activeSelf && (parent == null || parent.gameObject.activeInHierarchy);
            if (was && !now) Engine.Disable(gameObject);
            Detach();
            m_parent = parent;
            if (parent != null) parent.m_children.Add(this);
            if (worldPositionStays)
            {
                position = p;
                rotation = r;
                Vector3 ps = parent == null ? Vector3.one : parent.lossyScale;
                localScale = new Vector3(s.x / ps.x, s.y / ps.y, s.z / ps.z);
            }
            if (!was && now) Engine.Awaken(gameObject);
        }

        internal void Detach()
        {
            if (m_parent != null) m_parent.m_children.Remove(this);
            m_parent = null;
        }

        // A child by name, or a path of names separated by '/'.
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t.m_children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }
    }
}
