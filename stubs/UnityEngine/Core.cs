// Stand-in for the Unity engine's object model (UnityEngine): objects, components, the life
// cycle Unity gives them, the active hierarchy, tags, coroutines and the frame loop (Engine).
// It renders nothing; it runs the scripts as the player would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class SpaceAttribute : Attribute { }

    [Flags] public enum HideFlags { None = 0, HideInHierarchy = 1 }

    public class Object
    {
        internal bool destroyed;
        public string name;
        public HideFlags hideFlags;

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed, bNull = ReferenceEquals(b, null) || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return ReferenceEquals(this, o); }
        public override int GetHashCode() { return base.GetHashCode(); }

        /// <summary>
        /// Destroys at once, sending OnDisable and OnDestroy during the call, whereas Unity defers
        /// destruction to the end of the frame; a Transform passed here is removed, where Unity
        /// refuses.
        /// </summary>
        public static void Destroy(Object obj)
        {
            GameObject go = obj as GameObject;
            if (go != null) go.DestroyHierarchy();
            else if (obj is Component) ((Component)obj).gameObject.RemoveComponent((Component)obj);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            // Only a GameObject can be cloned here, while Unity also accepts a component and
            // clones its GameObject. Components are copied member by member, so references between
            // objects of the copied hierarchy still point into the original, where Unity remaps
            // them to the copy.
            return (T)(Object)((GameObject)(Object)original).Clone(null);
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (GameObject go in Engine.objects)
                if (go.activeInHierarchy)
                    foreach (Component c in go.components)
                        if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        /// <summary>
        /// Any string is accepted as a tag, whereas Unity throws when setting a tag that is not
        /// defined in its tag list.
        /// </summary>
        public string tag = "Untagged";
        public bool activeSelf { get; private set; }
        public Transform transform { get; private set; }

        /// <summary>A new active object; asking for a RectTransform gives it one in place of a Transform.</summary>
        public GameObject(string name, params Type[] components)
            : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform()) { }

        /// <summary>
        /// Of the component types passed to the public constructor, only RectTransform is used,
        /// whereas Unity adds each listed type.
        /// </summary>
        internal GameObject(string name, Transform transform)
        {
            this.name = name;
            activeSelf = true;
            this.transform = transform;
            transform.gameObject = this;
            components.Add(transform);
            Engine.objects.Add(this);
        }

        public bool activeInHierarchy
        {
            get { return !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public bool CompareTag(string t) { return tag == t; }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            c.gameObject = this;
            components.Add(c);
            if (activeInHierarchy) Engine.Activate(c);
            return c;
        }

        public T GetComponent<T>() where T : class
        {
            foreach (Component c in components) if (c is T) return c as T;
            return null;
        }

        public T GetComponentInParent<T>() where T : class
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return null;
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            bool was = activeInHierarchy;
            activeSelf = value;
            if (was != activeInHierarchy) Walk(was);
        }

        /// <summary>Depth first over this object and the children that follow its activity.</summary>
        void Walk(bool deactivate)
        {
            if (!deactivate && !activeInHierarchy) return;
            foreach (Component c in components.ToArray())
            {
                if (deactivate) Engine.Deactivate(c); else Engine.Activate(c);
            }
            foreach (Transform child in transform.children.ToArray())
                if (child.gameObject.activeSelf) child.gameObject.Walk(deactivate);
        }

        internal void RemoveComponent(Component c)
        {
            if (activeInHierarchy) Engine.Deactivate(c);
            Engine.Destroyed(c);
            components.Remove(c);
        }

        internal void DestroyHierarchy()
        {
            if (destroyed) return;
            if (activeInHierarchy) Walk(true);
            DestroyAll();
            if (transform.parent != null) transform.parent.children.Remove(transform);
        }

        void DestroyAll()
        {
            foreach (Component c in components) Engine.Destroyed(c);
            foreach (Transform child in transform.children) child.gameObject.DestroyAll();
            destroyed = true;
            Engine.objects.Remove(this);
        }

        internal GameObject Clone(Transform parent)
        {
            Transform t = (Transform)transform.Copy();
            t.children = new List<Transform>();
            GameObject copy = new GameObject(name, t) { tag = tag, activeSelf = activeSelf };
            t.SetParent(parent);
            foreach (Component c in components)
            {
                if (c == transform) continue;
                Component cc = c.Copy();
                cc.gameObject = copy;
                copy.components.Add(cc);
            }
            foreach (Transform child in transform.children) child.gameObject.Clone(t);
            if (copy.activeInHierarchy) foreach (Component c in copy.components.ToArray()) Engine.Activate(c);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public string tag { get { return gameObject.tag; } }
        public bool CompareTag(string t) { return gameObject.CompareTag(t); }
        public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }
        public T GetComponentInParent<T>() where T : class { return gameObject.GetComponentInParent<T>(); }
        internal Component Copy() { return (Component)MemberwiseClone(); }
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public void SetParent(Transform p)
        {
            if (parent != null) parent.children.Remove(this);
            parent = p;
            if (p != null) p.children.Add(this);
        }

        public int childCount { get { return children.Count; } }
        public Transform GetChild(int i) { return children[i]; }

        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.TransformPoint(localPosition); }
            set { localPosition = parent == null ? value : parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parent == null ? localRotation : parent.rotation * localRotation; }
            set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parent == null ? local : parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = parent == null ? p : parent.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(localRotation) * (local - localPosition);
            return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
        }

        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
    }

    /// <summary>A UI object's transform: rect is its area in its canvas's pixels, origin bottom left.</summary>
    public class RectTransform : Transform
    {
        /// <summary>
        /// Unity's RectTransform.rect is read-only and relative to the pivot; here it is a settable
        /// field, and no layout derives a child's rect from its parent's.
        /// </summary>
        public Rect rect;
    }

    public class Behaviour : Component
    {
        bool m_enabled = true;
        internal bool awoken, started;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (awoken && gameObject.activeInHierarchy) Engine.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled { get { return m_enabled && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Starts even on an inactive object, whereas Unity refuses and logs an error.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine(this, routine);
            Engine.coroutines.Add(c);
            c.Advance();
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in Engine.coroutines) if (c.owner == this) c.done = true;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitUntil : YieldInstruction
    {
        internal readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waiting;
        float resumeAt;
        int yieldFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }

        /// <summary>Runs on to the next yield; a yielded IEnumerator runs nested, at once.</summary>
        internal void Advance()
        {
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; return; }
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) done = true;
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator) { stack.Push((IEnumerator)current); continue; }
                waiting = current;
                yieldFrame = Time.frameCount;
                if (current is WaitForSeconds) resumeAt = Time.time + ((WaitForSeconds)current).seconds;
                return;
            }
        }

        /// <summary>Called once a frame after Update: resumes when what it waits for has come.</summary>
        internal void Step()
        {
            if (done || yieldFrame == Time.frameCount) return;
            if (!owner.gameObject.activeInHierarchy) { done = true; return; }
            if (waiting is WaitForSeconds && Time.time < resumeAt) return;
            if (waiting is WaitUntil && !((WaitUntil)waiting).predicate()) return;
            if (waiting is Coroutine && !((Coroutine)waiting).done) return;
            Advance();
        }
    }

    /// <summary>
    /// The player loop: Start before a behaviour's first Update, Update, then coroutines, once a
    /// frame. Run keeps real time at Application.targetFrameRate until Application.Quit; a test
    /// calls Step with a fixed delta and no sleeping.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();

        /// <summary>Runs one frame of deltaTime seconds; false once the application has quit.</summary>
        public static bool Step(float deltaTime)
        {
            if (Application.isQuitting) return false;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;
            List<Behaviour> live = new List<Behaviour>();
            foreach (GameObject go in objects.ToArray())
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour) live.Add((Behaviour)c);
            foreach (Behaviour b in live)
                if (!b.started && b.isActiveAndEnabled && !b.destroyed) { b.started = true; Send(b, "Start"); }
            // Only Start and Update are sent each frame; LateUpdate and FixedUpdate, which Unity
            // also calls, are never sent.
            foreach (Behaviour b in live)
                if (b.started && b.isActiveAndEnabled && !b.destroyed) Send(b, "Update");
            foreach (Coroutine c in coroutines.ToArray()) c.Step();
            coroutines.RemoveAll(c => c.done);
            Input.EndFrame();
            if (Application.isQuitting) Shutdown();
            return !Application.isQuitting;
        }

        /// <summary>Runs frames in real time until Application.Quit; beforeFrame runs at the start of each.</summary>
        public static int Run(Action beforeFrame)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            double last = 0;
            do
            {
                if (beforeFrame != null) beforeFrame();
                int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
                double next = last + 1.0 / rate, now = clock.Elapsed.TotalSeconds;
                if (next > now) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(next - now));
                now = clock.Elapsed.TotalSeconds;
                float dt = (float)(now - last);
                last = now;
                if (!Step(dt)) break;
            } while (true);
            return Application.quitCode;
        }

        /// <summary>OnApplicationQuit for every active behaviour, then every object is destroyed.</summary>
        static void Shutdown()
        {
            foreach (GameObject go in objects.ToArray())
                foreach (Component c in go.components.ToArray())
                    if (c is Behaviour && ((Behaviour)c).isActiveAndEnabled) Send((Behaviour)c, "OnApplicationQuit");
            DestroyAll();
        }

        static void DestroyAll()
        {
            foreach (GameObject go in objects.ToArray())
                if (go.transform.parent == null) go.DestroyHierarchy();
        }

        /// <summary>Destroys every object (with their OnDisable and OnDestroy) and clears every
        /// coroutine and engine setting, for a new scene.</summary>
        public static void Reset()
        {
            DestroyAll();
            objects.Clear();
            coroutines.Clear();
            Time.time = 0f;
            Time.deltaTime = 0f;
            Time.frameCount = 0;
            Application.isQuitting = false;
            Application.quitCode = 0;
            Application.targetFrameRate = -1;
            Input.EndFrame();
        }

        internal static void Activate(Component c)
        {
            Behaviour b = c as Behaviour;
            if (b == null) return;
            if (!b.awoken) { b.awoken = true; Send(b, "Awake"); }
            if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) Send(b, "OnEnable");
        }

        internal static void Deactivate(Component c)
        {
            Behaviour b = c as Behaviour;
            if (b == null) return;
            if (b.enabled && b.awoken) Send(b, "OnDisable");
            foreach (Coroutine co in coroutines) if (co.owner == b) co.done = true;
        }

        internal static void Destroyed(Component c)
        {
            Behaviour b = c as Behaviour;
            if (b != null && b.awoken && !b.destroyed) Send(b, "OnDestroy");
            c.destroyed = true;
        }

        /// <summary>Calls a Unity message (Awake, Update, ...) that the behaviour's class declares.</summary>
        internal static void Send(Behaviour b, string message)
        {
            Type type = b.GetType();
            string key = type.FullName + "." + message;
            MethodInfo m;
            if (!messages.TryGetValue(key, out m))
            {
                // Only parameterless methods are found, so a message declared with a parameter is
                // never called here, unlike in Unity.
                for (Type t = type; m == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = m;
            }
            if (m == null) return;
            try { m.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }
    }
}
