// Stand-in for the Unity engine (UnityEngine): the object model the game's scripts live in
// (Object, GameObject, Component, Behaviour, MonoBehaviour, Transform, RectTransform).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's object model: each GameObject holds its components with the Transform
    /// first, and destruction, activation, cloning, invokes and coroutines are handed to the Engine
    /// class.
    /// </summary>
    public class Object
    {
        internal bool destroyed;
        private string objectName;

        public virtual string name { get => objectName; set => objectName = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name + " (" + GetType().Name + ")";

        /// <summary>Destroyed at the end of the frame, after which OnDestroy runs and == null holds.</summary>
        public static void Destroy(Object obj) => Engine.QueueDestroy(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.keptOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Engine.Clone(original, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Engine.Clone(original, position, rotation);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeFlag = true;
        internal bool keptOnLoad;
        /// <summary>
        /// Any string is accepted here, while Unity throws when a tag not defined in the project is
        /// assigned.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, typeof(Transform)) { }

        /// <summary>Pass typeof(RectTransform) to give a UI object its RectTransform.</summary>
        public GameObject(string name, params Type[] componentTypes)
        {
            this.name = name;
            Type transformType = componentTypes.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            var tr = (Transform)Activator.CreateInstance(transformType, true);
            tr.go = this;
            components.Add(tr);
            Engine.Register(this);
            foreach (Type t in componentTypes)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => activeFlag;
        public bool activeInHierarchy => activeFlag && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            Engine.MainThreadOnly("SetActive");
            if (activeFlag == value) return;
            bool was = activeInHierarchy;
            activeFlag = value;
            Engine.ActivationChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            Engine.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        /// <summary>
        /// Inactive children and their components are included here, unlike Unity's parameterless
        /// overload, which skips inactive objects.
        /// </summary>
        public T[] GetComponentsInChildren<T>() => transform.SelfAndDescendants().SelectMany(t => t.gameObject.GetComponents<T>()).ToArray();
    }

    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public override string name { get => go?.name; set => go.name = value; }
        public string tag { get => go.tag; set => go.tag = value; }

        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain flag here: changing it does not run OnEnable or OnDisable as it does in Unity.
        /// </summary>
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && go != null && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) => Engine.StopCoroutine(this, routine);
        public void StopAllCoroutines() => Engine.StopAllCoroutines(this);

        public void Invoke(string methodName, float time) => Engine.Invoke(this, methodName, time);
        public void CancelInvoke() => Engine.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => Engine.CancelInvoke(this, methodName);
        public bool IsInvoking(string methodName) => Engine.IsInvoking(this, methodName);

        public static void print(object message) => Debug.Log(message);
    }

    public class Transform : Component
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        private Vector3 euler;

        public Transform parent { get => parentTransform; set => SetParent(value, true); }
        public Transform root => parentTransform is null ? this : parentTransform.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Vector3 position
        {
            // World position is the parent's position plus the local one, ignoring the parent's
            // rotation and scale, which Unity applies.
            get => parentTransform is null ? localPosition : parentTransform.position + localPosition;
            set => localPosition = parentTransform is null ? value : value - parentTransform.position;
        }

        public Vector3 eulerAngles { get => euler; set => euler = value; }
        public Quaternion rotation { get => Quaternion.Euler(euler); set => euler = value.eulerAngles; }

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            bool wasActive = gameObject.activeInHierarchy;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays) position = world;
            Engine.ActivationChanged(gameObject, wasActive);
        }

        /// <summary>
        /// Matches only a direct child's exact name, whereas Unity also accepts slash-separated
        /// paths.
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(c => c.name == childName);

        internal IEnumerable<Transform> SelfAndDescendants()
        {
            yield return this;
            foreach (Transform child in children.ToList())
                foreach (Transform t in child.SelfAndDescendants())
                    yield return t;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 offsetMin;
        public Vector2 sizeDelta = new Vector2(100, 100);

        /// <summary>
        /// Centred on the object and built from sizeDelta alone, whereas Unity also derives rect
        /// from the anchors and pivot.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
    }
}
