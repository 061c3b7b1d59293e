// Stand-in for the Unity engine's object model (Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform), written from this project's callers; no part of Unity itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Base of every engine object. A destroyed object compares equal to null, as in Unity.
    /// </summary>
    public class Object
    {
        string objectName;
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => base.GetHashCode();

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        /// <summary>
        /// Clones the whole hierarchy; references inside it point at the clones, lists and arrays
        /// are copied, and under a parent the clone keeps the original's local placement.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CloneTree(source, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component component)
                {
                    CopyFields(component, (Component)pair.Value, map);
                }
            }

            if (parent != null)
            {
                copy.transform.SetParent(parent, false);
            }
            else
            {
                copy.transform.localPosition = source.transform.position;
                copy.transform.localRotation = source.transform.rotation;
            }

            copy.SetActive(source.activeSelf);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            copy.SetActive(false);
            copy.layer = source.layer;
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component component in source.components)
            {
                if (!(component is Transform))
                {
                    var clone = (Component)Activator.CreateInstance(component.GetType());
                    copy.Attach(clone);
                    map[component] = clone;
                }
            }

            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.SetParent(copy.transform, false);
                childCopy.SetActive(child.gameObject.activeSelf);
            }

            return copy;
        }

        static readonly Type[] engineBases = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform) };

        /// <summary>
        /// Copies the public fields of game scripts, and every field of the stand-in's own
        /// components.
        /// </summary>
        static void CopyFields(Component source, Component copy, Dictionary<Object, Object> map)
        {
            if (source is Behaviour behaviour)
            {
                ((Behaviour)copy).enabled = behaviour.enabled;
            }

            for (Type type = source.GetType(); !engineBases.Contains(type); type = type.BaseType)
            {
                bool stub = type.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((field.IsPublic || stub) && !field.IsInitOnly)
                    {
                        field.SetValue(copy, Remap(field.GetValue(source), map));
                    }
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object engineObject:
                    return map.TryGetValue(engineObject, out Object clone) ? clone : value;
                case Array array:
                    Array newArray = (Array)array.Clone();
                    for (int i = 0; i < newArray.Length; i++)
                    {
                        newArray.SetValue(Remap(array.GetValue(i), map), i);
                    }

                    return newArray;
                case IList list:
                    var newList = (IList)Activator.CreateInstance(list.GetType());
                    foreach (object item in list)
                    {
                        newList.Add(Remap(item, map));
                    }

                    return newList;
                case IDictionary dictionary:
                    var newDictionary = (IDictionary)Activator.CreateInstance(dictionary.GetType());
                    foreach (DictionaryEntry entry in dictionary)
                    {
                        newDictionary[entry.Key] = entry.Value;
                    }

                    return newDictionary;
                default:
                    return value;
            }
        }

        /// <summary>
        /// Acts at the end of the frame, or t seconds later.
        /// </summary>
        public static void Destroy(Object obj, float t = 0)
        {
            EngineHost.ScheduleDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject gameObject = target as GameObject ?? ((Component)target).gameObject;
            gameObject.transform.root.gameObject.kept = true;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return EngineHost.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToArray();
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool kept;
        bool active = true;

        public int layer;

        public Transform transform { get; }

        /// <summary>
        /// A RectTransform among the types takes the Transform's place, as for UI objects.
        /// </summary>
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            transform = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            Attach(transform);
            EngineHost.objects.Add(this);
            foreach (Type type in types.Where(t => !typeof(Transform).IsAssignableFrom(t)))
            {
                AddComponent(type);
            }
        }

        public bool activeSelf => active;

        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active != value)
            {
                active = value;
                Refresh();
            }
        }

        /// <summary>
        /// Brings every script below this object up to date with its active state.
        /// </summary>
        internal void Refresh()
        {
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToArray())
            {
                behaviour.Sync();
            }

            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.Refresh();
            }
        }

        internal void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            Attach(component);
            (component as MonoBehaviour)?.Sync();
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        /// <summary>
        /// This object and its descendants, active ones only.
        /// </summary>
        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            Collect(found);
            return found.ToArray();
        }

        void Collect<T>(List<T> found)
        {
            if (activeInHierarchy)
            {
                found.AddRange(components.OfType<T>());
                foreach (Transform child in transform.children)
                {
                    child.gameObject.Collect(found);
                }
            }
        }

        /// <summary>
        /// Calls the named method with the value on every script of this object.
        /// </summary>
        public void SendMessage(string methodName, object value)
        {
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToArray())
            {
                EngineHost.Call(behaviour, methodName, value);
            }
        }

        /// <summary>
        /// Destroys this object and its children at once: OnDisable, then removal.
        /// </summary>
        internal void Kill()
        {
            if (destroyed)
            {
                return;
            }

            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.Kill();
            }

            destroyed = true;
            foreach (Component component in components)
            {
                component.destroyed = true;
                (component as MonoBehaviour)?.Sync();
            }

            transform.parent?.children.Remove(transform);
            EngineHost.objects.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                isEnabled = value;
                (this as MonoBehaviour)?.Sync();
            }
        }
    }

    /// <summary>
    /// Its private Awake, OnEnable, Start, FixedUpdate, Update and OnDisable are found by name
    /// and run as Unity runs them.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        bool awoken;
        internal bool live;
        internal bool started;

        internal void Sync()
        {
            if (!awoken && !destroyed && gameObject.activeInHierarchy)
            {
                awoken = true;
                EngineHost.Call(this, "Awake");
            }

            bool run = enabled && !destroyed && gameObject.activeInHierarchy;
            if (run != live)
            {
                live = run;
                EngineHost.Call(this, run ? "OnEnable" : "OnDisable");
            }
        }

        /// <summary>
        /// Runs the routine to its first yield at once, then on later frames.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            EngineHost.StartCoroutine(this, routine);
        }

        public void Invoke(string methodName, float time)
        {
            EngineHost.StartCoroutine(this, Delay(methodName, time));
        }

        IEnumerator Delay(string methodName, float time)
        {
            yield return new WaitForSeconds(time);
            EngineHost.Call(this, methodName);
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value);
        }

        public Transform root => parentTransform == null ? this : parentTransform.root;

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public Transform Find(string childName) => children.FirstOrDefault(c => c.name == childName);

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                localScale = newParent == null ? worldScale : Vector3.Scale(worldScale, newParent.lossyScale.Reciprocal());
            }

            gameObject.Refresh();
        }

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.localToWorldMatrix.MultiplyPoint3x4(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.worldToLocalMatrix.MultiplyPoint3x4(value);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        public Vector3 right => rotation * Vector3.right;

        public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(position, rotation, lossyScale);

        public Matrix4x4 worldToLocalMatrix =>
            Matrix4x4.TRS(Vector3.zero, Quaternion.identity, lossyScale.Reciprocal())
            * Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(rotation), Vector3.one)
            * Matrix4x4.TRS(-position, Quaternion.identity, Vector3.one);

        /// <summary>
        /// Turns by Euler angles in local space.
        /// </summary>
        public void Rotate(float x, float y, float z)
        {
            localRotation = localRotation * Quaternion.Euler(x, y, z);
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion turn = Quaternion.AngleAxis(angle, axis);
            position = point + turn * (position - point);
            rotation = turn * rotation;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta;
    }
}
