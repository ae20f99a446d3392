// Stand-in for the Unity engine: objects, game objects, components and transforms, with
// Instantiate cloning a hierarchy as Unity does. Written from the scripts' calls; no rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public class Object
    {
        private string _name = "";

        [NonSerialized] internal bool destroyed;

        public virtual string name
        {
            get => _name;
            set => _name = value;
        }

        /// <summary>As in Unity, a destroyed object compares equal to null.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object obj) => PlayerLoop.Destroy(obj);

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            switch (original)
            {
                case GameObject go:
                    return (T) (Object) Cloner.CloneHierarchy(go, parent, worldPositionStays);
                case Component comp:
                    GameObject clone = Cloner.CloneHierarchy(comp.gameObject, parent, worldPositionStays);
                    return (T) (Object) clone.GetComponent(comp.GetType());
                default:
                    // Anything that is neither a game object nor a component throws here unless a
                    // subclass overrides CloneAsset, whereas Unity also instantiates other
                    // objects, such as ScriptableObject assets.
                    return (T) original.CloneAsset();
            }
        }

        internal virtual Object CloneAsset() => throw new NotSupportedException("Instantiate of " + GetType().Name);
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool activeField = true;
        [NonSerialized] internal bool isPrefab;

        public string tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name, params Type[] componentTypes)
        {
            this.name = name;
            bool rect = componentTypes.Contains(typeof(RectTransform));
            Attach(rect ? new RectTransform() : new Transform());
            PlayerLoop.sceneObjects.Add(this);
            foreach (Type t in componentTypes)
            {
                if (!typeof(Transform).IsAssignableFrom(t))
                {
                    AddComponent(t);
                }
            }
        }

        public Transform transform { get; private set; }
        public GameObject gameObject => this;
        public bool activeSelf => activeField;
        public bool activeInHierarchy => activeField && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeField != value)
            {
                activeField = value;
                // Deactivating only clears the flag here, whereas Unity also sends OnDisable to
                // the enabled behaviours in the hierarchy.
                if (value)
                {
                    PlayerLoop.AwakeAll(this);
                }
            }
        }

        /// <summary>
        /// Stand-in only: marks this hierarchy as a prefab asset, which is never updated, never found
        /// by FindGameObjectsWithTag, and whose clones are ordinary scene objects.
        /// </summary>
        public GameObject MarkAsPrefab()
        {
            foreach (GameObject go in Hierarchy(true))
            {
                go.isPrefab = true;
                PlayerLoop.sceneObjects.Remove(go);
                foreach (Component c in go.components)
                {
                    PlayerLoop.Unregister(c);
                }
            }
            return this;
        }

        internal void Attach(Component c)
        {
            c.owner = this;
            if (c is Transform t)
            {
                transform = t;
                components.Insert(0, t);
            }
            else
            {
                components.Add(c);
            }
        }

        public T AddComponent<T>() where T : Component => (T) AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            // When the object has a plain Transform, this stub attaches a new RectTransform at
            // index 0 and makes it the transform. The old Transform stays in the component list,
            // and its parent and children are not moved. Unity instead swaps the Transform for a
            // RectTransform in place.
            if (type == typeof(RectTransform) && transform is RectTransform)
            {
                return transform;
            }
            var c = (Component) Activator.CreateInstance(type, true);
            Attach(c);
            if (!isPrefab)
            {
                PlayerLoop.Register(c);
                if (!PlayerLoop.loading && activeInHierarchy)
                {
                    PlayerLoop.SendAwake(c);
                }
            }
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t && !c.destroyed)
                {
                    return t;
                }
            }
            return default;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        /// <summary>
        /// This object's components and those of its descendants that are active below it (all of
        /// them with includeInactive).
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            foreach (GameObject go in Hierarchy(includeInactive))
            {
                found.AddRange(go.components.Where(c => !c.destroyed).OfType<T>());
            }
            return found.ToArray();
        }

        internal IEnumerable<GameObject> Hierarchy(bool includeInactive)
        {
            yield return this;
            foreach (Transform child in transform.children.ToList())
            {
                if (includeInactive || child.gameObject.activeSelf)
                {
                    foreach (GameObject go in child.gameObject.Hierarchy(includeInactive))
                    {
                        yield return go;
                    }
                }
            }
        }

        /// <summary>
        /// A tag that no object carries gives an empty array in this stub, whereas Unity throws for
        /// a tag that is not defined in the project.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            PlayerLoop.sceneObjects.Where(go => go.tag == tag && go.activeInHierarchy && !go.destroyed).ToArray();
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;

        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public string tag => owner.tag;

        public override string name
        {
            get => owner.name;
            set => owner.name = value;
        }

        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        public bool enabled = true;

        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentField;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        private Vector3 _localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public virtual Vector3 localPosition
        {
            get => _localPosition;
            set => _localPosition = value;
        }

        public Transform parent
        {
            get => parentField;
            set => SetParent(value, true);
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public Vector3 position
        {
            get => parentField is null ? localPosition : parentField.TransformPoint(localPosition);
            set => localPosition = parentField is null ? value : parentField.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentField is null ? localRotation : parentField.rotation * localRotation;
            set => localRotation = parentField is null ? value : Quaternion.Inverse(parentField.rotation) * value;
        }

        public Vector3 lossyScale => parentField is null ? localScale : Vector3.Scale(parentField.lossyScale, localScale);

        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parentField is null ? local : parentField.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = parentField is null ? p : parentField.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(localRotation) * (local - localPosition);
            return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
        }

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            parentField?.children.Remove(this);
            parentField = newParent;
            newParent?.children.Add(this);
            // Only position and rotation are kept here; Unity's SetParent with worldPositionStays
            // also adjusts localScale so that the world scale stays the same.
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
            }
            if (!PlayerLoop.loading && gameObject.activeInHierarchy)
            {
                PlayerLoop.AwakeAll(gameObject);
            }
        }

        public void SetAsLastSibling()
        {
            if (parentField != null)
            {
                parentField.children.Remove(this);
                parentField.children.Add(this);
            }
        }

        /// <summary>A child by name, or a path of names separated by '/'.</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.gameObject.name == part);
                if (t is null)
                {
                    return null;
                }
            }
            return t;
        }
    }

    /// <summary>
    /// Keeps its anchored position, as Unity does, and derives its local position from the anchor
    /// point in the parent's rect (anchorMin; stretched anchors are not laid out).
    /// </summary>
    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        private float _z;

        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);

        private Vector2 AnchorPoint()
        {
            if (parentField is RectTransform p)
            {
                Rect r = p.rect;
                return new Vector2(r.x + anchorMin.x * r.width, r.y + anchorMin.y * r.height);
            }
            return Vector2.zero;
        }

        public override Vector3 localPosition
        {
            get
            {
                Vector2 p = AnchorPoint() + anchoredPosition;
                return new Vector3(p.x, p.y, _z);
            }
            set
            {
                anchoredPosition = (Vector2) value - AnchorPoint();
                _z = value.z;
            }
        }

        /// <summary>Bottom-left, top-left, top-right, bottom-right, in world space.</summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0));
        }
    }

    /// <summary>Instantiate: a new hierarchy with fresh components whose serialized fields are copied.</summary>
    internal static class Cloner
    {
        private static readonly Assembly EngineAssembly = typeof(Cloner).Assembly;
        private static readonly object Skip = new object();

        public static GameObject CloneHierarchy(GameObject original, Transform parent, bool worldPositionStays)
        {
            var map = new Dictionary<Object, Object>();
            GameObject root = CloneObject(original, map);
            foreach (KeyValuePair<Object, Object> pair in map.ToList())
            {
                if (pair.Key is Component src)
                {
                    CopyFields(src, (Component) pair.Value, map);
                }
            }
            foreach (GameObject go in root.Hierarchy(true))
            {
                foreach (Component c in go.components)
                {
                    PlayerLoop.Register(c);
                }
            }
            if (parent != null)
            {
                root.transform.SetParent(parent, worldPositionStays);
            }
            if (!PlayerLoop.loading && root.activeInHierarchy)
            {
                PlayerLoop.AwakeAll(root);
            }
            return root;
        }

        private static GameObject CloneObject(GameObject src, Dictionary<Object, Object> map)
        {
            // The clone takes the original's name unchanged, whereas Unity's Instantiate appends
            // "(Clone)" to it.
            GameObject go = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            go.tag = src.tag;
            go.activeField = src.activeField;
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (Component c in src.components.Skip(1))
            {
                var copy = (Component) Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.transform.children)
            {
                GameObject childCopy = CloneObject(child.gameObject, map);
                childCopy.transform.parentField = go.transform;
                go.transform.children.Add(childCopy.transform);
            }
            return go;
        }

        private static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            for (Type t = src.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
            {
                bool engine = t.Assembly == EngineAssembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsInitOnly && !engine)
                    {
                        continue;
                    }
                    if (!engine && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)
                    {
                        continue;
                    }
                    object value = CopyValue(f.GetValue(src), map, engine);
                    if (value != Skip && !f.IsInitOnly)
                    {
                        f.SetValue(dst, value);
                    }
                }
            }
        }

        internal static object CopyValue(object value, Dictionary<Object, Object> map, bool engine)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _:
                case ValueType _:
                    return value;
                case Events.UnityEventBase e:
                    return e.CloneWith(v => CopyValue(v, map, true));
                case Array array:
                    Array newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        newArray.SetValue(CopyValue(array.GetValue(i), map, engine), i);
                    }
                    return newArray;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList) Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                    {
                        newList.Add(CopyValue(item, map, engine));
                    }
                    return newList;
                case object plain when plain.GetType().Assembly == EngineAssembly:
                    // The engine's own serializable classes, such as an event trigger's entries
                    object copy = Activator.CreateInstance(plain.GetType(), true);
                    foreach (FieldInfo f in plain.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        f.SetValue(copy, CopyValue(f.GetValue(plain), map, true));
                    }
                    return copy;
                default:
                    // For fields declared outside the engine's assembly, a value of any other
                    // type, such as a user's own serializable class, is skipped, so the clone
                    // keeps what its constructor set. Unity copies such classes field by field.
                    return engine ? value : Skip;
            }
        }
    }
}
