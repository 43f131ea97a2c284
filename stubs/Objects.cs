// Stand-in for the Unity engine: objects, components, coroutines and the frame loop that the host
// (the start, the tests) drives one frame at a time with Engine.Frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();
        internal Object CloneRaw() => (Object)MemberwiseClone();

        public static void Destroy(Object obj)
        {
            if (obj != null)
                Engine.destroyQueue.Add(obj);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            Engine.Clone(original, parent, false, default, default);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            Engine.Clone(original, parent, true, position, rotation);

        // Components of active objects only, in the order their objects were made.
        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public Transform transform;
        internal List<Component> components = new List<Component>();
        internal bool inScene = true;
        private bool active = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Type transformType = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            transform = (Transform)Activator.CreateInstance(transformType);
            transform.gameObject = this;
            this.components.Add(transform);
            Engine.scene.Add(this);

            foreach (Type type in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
                AddComponent(type);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// No OnEnable or OnDisable is ever called in this stub, unlike Unity, which calls them
        /// when an object is activated or deactivated.
        /// </summary>
        public void SetActive(bool value)
        {
            if (active == value)
                return;

            active = value;

            if (value)
            {
                Engine.Wake(this);
                return;
            }

            // Deactivating an object stops the coroutines of everything under it.
            foreach (MonoBehaviour behaviour in GetComponentsInChildren<MonoBehaviour>())
                behaviour.StopAllCoroutines();
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        /// <summary>
        /// Components on inactive children are included here, unlike Unity's default, which skips
        /// inactive objects.
        /// </summary>
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        internal IEnumerable<T> GetComponentsInChildren<T>() =>
            components.OfType<T>().Concat(transform.children.ToList().SelectMany(c => c.gameObject.GetComponentsInChildren<T>()));

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type requiredType in required.types)
                {
                    if (GetComponent(requiredType) == null)
                        AddComponent(requiredType);
                }
            }

            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            Engine.Wake(this);
            return component;
        }

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) =>
            Engine.scene.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    }

    public class Transform : Component
    {
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent => parentTransform;

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;

            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);

            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        /// <summary>
        /// localScale plays no part here, unlike Unity, where the parent's scale also scales a
        /// child's offset.
        /// </summary>
        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 right => rotation * Vector3.right;

        /// <summary>
        /// Only direct children with exactly this name are found, unlike Unity, which also accepts
        /// a slash-separated path to deeper children.
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(c => c.name == childName);
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        internal List<Coroutine> routines = new List<Coroutine>();
        internal List<KeyValuePair<string, float>> invokes = new List<KeyValuePair<string, float>>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }

            Coroutine coroutine = new Coroutine { routine = routine };
            routines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
                routine.done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine routine in routines)
                routine.done = true;
        }

        public void Invoke(string methodName, float time) =>
            invokes.Add(new KeyValuePair<string, float>(methodName, Time.time + time));
    }

    public sealed class Coroutine
    {
        internal IEnumerator routine;
        internal bool done;
        internal float resumeTime;
        internal int lastFrame;

        // Runs to the next yield: null waits a frame, WaitForSeconds waits scaled time.
        internal void Step()
        {
            lastFrame = Time.frameCount;

            if (!routine.MoveNext() || done)
            {
                done = true;
                return;
            }

            // Any other yielded value, including a Coroutine or a nested IEnumerator, waits only
            // one frame here, unlike Unity, which waits for it to finish.
            resumeTime = routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>The frame loop: the host calls Frame once for each frame of 1/60 s.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static bool building;
        private static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

        /// <summary>Set by Application.Quit; the host ends its loop.</summary>
        public static bool QuitRequested;

        /// <summary>
        /// Only Start, Update, coroutines and Invoke are run, so a script's LateUpdate or
        /// FixedUpdate is never called here, unlike in Unity.
        /// </summary>
        public static void Frame()
        {
            Time.Tick();
            Input.BeginFrame();

            foreach (MonoBehaviour behaviour in Behaviours())
            {
                if (Runs(behaviour) && !behaviour.started)
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
            }

            foreach (MonoBehaviour behaviour in Behaviours())
            {
                if (Runs(behaviour) && behaviour.started)
                    Call(behaviour, "Update");
            }

            foreach (MonoBehaviour behaviour in Behaviours())
            {
                foreach (Coroutine routine in behaviour.routines.ToList())
                {
                    if (!routine.done && routine.lastFrame < Time.frameCount && Time.time >= routine.resumeTime)
                        routine.Step();
                }

                behaviour.routines.RemoveAll(r => r.done);

                foreach (KeyValuePair<string, float> due in behaviour.invokes.Where(i => Time.time >= i.Value).ToList())
                {
                    behaviour.invokes.Remove(due);
                    Call(behaviour, due.Key);
                }
            }

            foreach (Object obj in destroyQueue.ToList())
            {
                if (obj is GameObject gameObject)
                    DestroyTree(gameObject);
                else if (obj is Component component)
                    Kill(component);
            }

            destroyQueue.Clear();
            SceneManagement.SceneManager.EndFrame();
        }

        /// <summary>Keeps a template object out of the scene and its frame loop, as a prefab asset is.</summary>
        public static GameObject Prefab(GameObject gameObject)
        {
            foreach (Transform t in gameObject.GetComponentsInChildren<Transform>())
            {
                t.gameObject.inScene = false;
                scene.Remove(t.gameObject);
            }

            return gameObject;
        }

        internal static void LoadScene(Action build)
        {
            foreach (GameObject root in scene.Where(g => g.transform.parent == null).ToList())
                DestroyTree(root);

            building = true;

            try
            {
                build();
            }
            finally
            {
                building = false;
            }

            foreach (GameObject root in scene.Where(g => g.transform.parent == null).ToList())
                Wake(root);
        }

        // Awake, once, for every behaviour under an object that is active in the scene.
        internal static void Wake(GameObject gameObject)
        {
            if (building || !gameObject.inScene || !gameObject.activeInHierarchy)
                return;

            foreach (MonoBehaviour behaviour in gameObject.GetComponentsInChildren<MonoBehaviour>().ToList())
            {
                if (!behaviour.awoken && behaviour.gameObject.activeInHierarchy)
                {
                    behaviour.awoken = true;
                    Call(behaviour, "Awake");
                }
            }
        }

        internal static T Clone<T>(T original, Transform parent, bool place, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, map);
            copy.name = source.name + "(Clone)";

            // References inside the copied hierarchy point at the copies, as Unity's Instantiate does.
            foreach (Component component in map.Values.OfType<Component>().Where(c => !(c is Transform)))
            {
                for (Type type = component.GetType(); type != typeof(Component); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object value = field.GetValue(component);

                        if (value is Object reference && map.TryGetValue(reference, out Object mapped))
                            field.SetValue(component, mapped);
                        else if (value is Events.UnityEventBase unityEvent)
                            field.SetValue(component, unityEvent.Copy());
                    }
                }
            }

            copy.transform.SetParent(parent, false);

            if (place)
            {
                copy.transform.position = position;
                copy.transform.rotation = rotation;
            }

            Wake(copy);
            return (T)map[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            // MemberwiseClone copies every field, private unserialized ones included, unlike
            // Unity's Instantiate, which copies only serialized fields. References held inside
            // arrays are not remapped to the copies here, while Unity remaps them.
            GameObject copy = (GameObject)source.CloneRaw();
            copy.components = new List<Component>();
            copy.inScene = true;
            scene.Add(copy);
            map[source] = copy;

            foreach (Component component in source.components)
            {
                Component clone = (Component)component.CloneRaw();
                clone.gameObject = copy;
                copy.components.Add(clone);
                map[component] = clone;

                if (clone is MonoBehaviour behaviour)
                {
                    behaviour.awoken = behaviour.started = false;
                    behaviour.routines = new List<Coroutine>();
                    behaviour.invokes = new List<KeyValuePair<string, float>>();
                }
            }

            copy.transform = (Transform)map[source.transform];
            copy.transform.parentTransform = null;
            copy.transform.children = new List<Transform>();

            foreach (Transform child in source.transform.children)
                CopyTree(child.gameObject, map).transform.SetParent(copy.transform, false);

            return copy;
        }

        private static void DestroyTree(GameObject gameObject)
        {
            if (gameObject.destroyed)
                return;

            foreach (Transform child in gameObject.transform.children.ToList())
                DestroyTree(child.gameObject);

            foreach (Component component in gameObject.components.ToList())
                Kill(component);

            gameObject.destroyed = true;
            gameObject.transform.parent?.children.Remove(gameObject.transform);
            scene.Remove(gameObject);
        }

        private static void Kill(Component component)
        {
            if (component.destroyed)
                return;

            if (component is MonoBehaviour behaviour)
            {
                behaviour.StopAllCoroutines();
                behaviour.invokes.Clear();

                if (behaviour.awoken)
                    Call(behaviour, "OnDestroy");
            }

            component.destroyed = true;
            component.gameObject.components.Remove(component);
        }

        private static List<MonoBehaviour> Behaviours() =>
            scene.SelectMany(g => g.components).OfType<MonoBehaviour>().ToList();

        private static bool Runs(MonoBehaviour behaviour) =>
            behaviour.awoken && !behaviour.destroyed && behaviour.enabled && behaviour.gameObject.activeInHierarchy;

        // Unity calls its messages (Awake, Start, Update, OnDestroy, Invoke's) by name; a script
        // error is logged and the frame goes on.
        private static void Call(MonoBehaviour behaviour, string methodName)
        {
            // A Start that returns IEnumerator only creates the enumerator here, so its body never
            // runs, unlike Unity, which runs it as a coroutine.
            string key = behaviour.GetType().FullName + "." + methodName;

            if (!methods.TryGetValue(key, out MethodInfo method))
                methods[key] = method = behaviour.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);

            try
            {
                method?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }
    }
}
