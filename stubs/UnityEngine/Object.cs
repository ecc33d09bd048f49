// Stand-in for the Unity engine (UnityEngine.dll), which is not here: the object model this
// project calls (objects, components, behaviours, coroutines), behaving as Unity does where the
// project relies on it. It renders nothing. EngineHost (Engine.cs) is the host's part.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_Destroyed;

        public string name { get; set; }

        public static void Destroy(Object obj)
        {
            if ((object)obj != null)
            {
                EngineHost.QueueDestroy(obj);
            }
        }

        // The stand-in never unloads a scene, so every object already survives a scene load.
        public static void DontDestroyOnLoad(Object target)
        {
        }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object x, Object y)
        {
            bool xNull = (object)x == null || x.m_Destroyed;
            bool yNull = (object)y == null || y.m_Destroyed;
            if (xNull || yNull)
            {
                return xNull && yNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object obj)
        {
            return obj != null;
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && m_Destroyed;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_All = new List<GameObject>();
        internal readonly List<Component> m_Components = new List<Component>();
        private bool m_Active = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            transform.m_GameObject = this;
            m_Components.Add(transform);
            s_All.Add(this);
            foreach (Type t in components)
            {
                if (!typeof(Transform).IsAssignableFrom(t))
                {
                    AddComponent(t);
                }
            }
        }

        public Transform transform { get; private set; }

        public bool activeSelf
        {
            get { return m_Active; }
        }

        public bool activeInHierarchy
        {
            get { return m_Active && !m_Destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// Unlike Unity, turning an object on or off sends no OnEnable or OnDisable to its
        /// behaviours here; this stub only wakes behaviours that have not yet run Awake.
        /// </summary>
        public void SetActive(bool value)
        {
            if (m_Active == value)
            {
                return;
            }
            m_Active = value;
            if (activeInHierarchy)
            {
                AwakeInHierarchy();
            }
        }

        // A behaviour added to an inactive object is woken when the object becomes active.
        private void AwakeInHierarchy()
        {
            foreach (Component c in m_Components.ToArray())
            {
                (c as MonoBehaviour)?.DoAwake();
            }
            foreach (Transform child in transform.m_Children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    child.gameObject.AwakeInHierarchy();
                }
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return AddComponent(typeof(T)) as T;
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                return null;
            }
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.m_GameObject = this;
            m_Components.Add(component);
            if (activeInHierarchy)
            {
                (component as MonoBehaviour)?.DoAwake();
            }
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
            {
                if (c is T found && !c.m_Destroyed)
                {
                    return found;
                }
            }
            return default(T);
        }

        // As in Unity, only active objects are found. A path "A/B" names B under a parent A.
        public static GameObject Find(string name)
        {
            string[] path = name.Trim('/').Split('/');
            foreach (GameObject go in s_All)
            {
                if (!go.activeInHierarchy || go.name != path[path.Length - 1])
                {
                    continue;
                }
                Transform t = go.transform;
                int i = path.Length - 2;
                while (i >= 0 && t.parent != null && t.parent.gameObject.name == path[i])
                {
                    t = t.parent;
                    i--;
                }
                if (i < 0 && (!name.StartsWith("/") || t.parent == null))
                {
                    return go;
                }
            }
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject
        {
            get { return m_GameObject; }
        }

        public Transform transform
        {
            get { return m_GameObject.transform; }
        }

        public new string name
        {
            get { return m_GameObject.name; }
            set { m_GameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return m_GameObject.GetComponent<T>();
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> m_Children = new List<Transform>();
        private Transform m_Parent;

        public Transform parent
        {
            get { return m_Parent; }
            set { SetParent(value); }
        }

        public void SetParent(Transform newParent)
        {
            if (m_Parent != null)
            {
                m_Parent.m_Children.Remove(this);
            }
            m_Parent = newParent;
            if (newParent != null)
            {
                newParent.m_Children.Add(this);
            }
        }

        // Unlike GameObject.Find, this finds inactive children too.
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current.m_Children.Find(c => !c.m_GameObject.m_Destroyed && c.m_GameObject.name == part);
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }

        // The pivot is the centre of the rectangle.
        public Rect rect
        {
            get { return new Rect(-sizeDelta.x / 2f, -sizeDelta.y / 2f, sizeDelta.x, sizeDelta.y); }
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// In this stub a plain flag with no effect when set, unlike Unity, where changing enabled
        /// on a MonoBehaviour sends it OnEnable or OnDisable.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal string methodName;
        internal object waitingFor;
        internal int lastStepFrame;
        internal bool done;
    }

    public class AsyncOperation : YieldInstruction
    {
        private volatile bool m_IsDone;

        public bool isDone
        {
            get { return m_IsDone; }
            internal set { m_IsDone = value; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<string, MethodInfo> s_Messages = new Dictionary<string, MethodInfo>();
        private static readonly object s_NextFrame = new object();
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();
        internal bool m_Awoken;
        internal bool m_Started;

        internal void DoAwake()
        {
            if (!m_Awoken && !m_Destroyed)
            {
                m_Awoken = true;
                SendMessage("Awake");
            }
        }

        // Calls a message method (Awake, Update, ...) declared on the behaviour, private ones too.
        internal void SendMessage(string message)
        {
            MethodInfo method = FindMethod(GetType(), message);
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        private static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.FullName + ":" + name;
            lock (s_Messages)
            {
                if (!s_Messages.TryGetValue(key, out MethodInfo method))
                {
                    for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    {
                        method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    }
                    s_Messages[key] = method;
                }
                return method;
            }
        }

        /// <summary>
        /// Unity logs an error and starts nothing when the behaviour's object is inactive; this
        /// stub starts and steps the coroutine regardless.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return StartCoroutine(routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo method = FindMethod(GetType(), methodName);
            if (method == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return StartCoroutine((IEnumerator)method.Invoke(this, null), methodName);
        }

        private Coroutine StartCoroutine(IEnumerator routine, string methodName)
        {
            var coroutine = new Coroutine { routine = routine, methodName = methodName };
            m_Coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            m_Coroutines.FindAll(c => c.routine == routine).ForEach(Stop);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                Stop(routine);
            }
        }

        public void StopCoroutine(string methodName)
        {
            m_Coroutines.FindAll(c => c.methodName == methodName).ForEach(Stop);
        }

        private void Stop(Coroutine coroutine)
        {
            coroutine.done = true;
            m_Coroutines.Remove(coroutine);
        }

        // Runs the coroutine to its next yield. It waits on an AsyncOperation until done, on a
        // Coroutine until finished, and on anything else (null included) until the next frame.
        internal void Step(Coroutine c)
        {
            if (c.done || c.lastStepFrame == Time.frameCount && c.waitingFor != null || c.waitingFor is AsyncOperation op && !op.isDone || c.waitingFor is Coroutine other && !other.done)
            {
                return;
            }
            c.lastStepFrame = Time.frameCount;
            bool more;
            try
            {
                more = c.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more)
            {
                Stop(c);
                return;
            }
            c.waitingFor = c.routine.Current is IEnumerator nested ? StartCoroutine(nested) : c.routine.Current ?? s_NextFrame;
        }
    }
}
