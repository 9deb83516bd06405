// A stand-in for the Unity engine: objects, game objects, components and transforms.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

/// <summary>Marks a field (or, with field:, a property's backing field) as saved in the scene.</summary>
public class SerializeField : System.Attribute { }

public static class Debug
{
    public static void Log(object message) => System.Console.WriteLine(message);
}

/// <summary>Base of what the engine owns; a destroyed one equals null and is false.</summary>
public class Object
{
    private string objName;
    internal bool destroyed;
    public virtual string name { get => objName; set => objName = value; }

    internal static bool Alive(Object o) => (object)o != null && !o.destroyed;
    public static implicit operator bool(Object o) => Alive(o);
    public static bool operator ==(Object a, Object b) => Alive(a) && Alive(b) ? ReferenceEquals(a, b) : !Alive(a) && !Alive(b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public override bool Equals(object o) => o is Object other ? this == other : o == null && !Alive(this);
    public override int GetHashCode() => base.GetHashCode();
    public override string ToString() => name;

    public static void Destroy(Object obj, float t = 0) => Engine.ScheduleDestroy(obj, t);
    /// <summary>
    /// Does nothing in this stub, which never loads another scene; Unity moves the object into a
    /// scene that survives scene loads.
    /// </summary>
    public static void DontDestroyOnLoad(Object target) { }
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        => Engine.Clone(original, position, rotation);
    public static T[] FindObjectsOfType<T>() where T : Object
        => Engine.scene.Where(go => go.activeInHierarchy).SelectMany(go => go.components).OfType<T>().ToArray();
}

public sealed class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();
    internal bool inScene, activeFlag = true;
    public string tag = "Untagged";
    public int layer;
    public Transform transform { get; }

    public GameObject(string name = "New Game Object") : this(name, true) { }
    internal GameObject(string name, bool inScene)
    {
        this.name = name;
        this.inScene = inScene;
        Attach(transform = new Transform(), false);
        if (inScene) Engine.scene.Add(this);
    }

    public bool activeSelf => activeFlag;
    public bool activeInHierarchy => activeFlag && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
    public void SetActive(bool value)
    {
        if (activeFlag == value) return;
        activeFlag = value;
        // No OnEnable or OnDisable message is sent here, unlike Unity, which sends them to the
        // affected behaviours.
        if (value) Engine.Wake(this); else Engine.StopInactiveCoroutines();
    }
    public bool CompareTag(string t) => tag == t;

    public T AddComponent<T>() where T : Component
    {
        var c = (T)System.Activator.CreateInstance(typeof(T), true);
        Attach(c, true);
        return c;
    }

    internal void Attach(Component c, bool awake)
    {
        c.gameObject = this;
        components.Add(c);
        Engine.EmptySerializedCollections(c);
        if (awake && inScene && activeInHierarchy) Engine.Awake(c);
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public T[] GetComponents<T>() => components.OfType<T>().ToArray();

    /// <summary>This object's components, then its children's, depth first.</summary>
    private IEnumerable<Component> Tree(bool includeInactive)
        => includeInactive || activeInHierarchy
            ? components.Concat(transform.children.SelectMany(t => t.gameObject.Tree(includeInactive))) : Enumerable.Empty<Component>();
    public Component GetComponentInChildren(System.Type type, bool includeInactive = false) => Tree(includeInactive).FirstOrDefault(type.IsInstanceOfType);
    public Component[] GetComponentsInChildren(System.Type type, bool includeInactive = false) => Tree(includeInactive).Where(type.IsInstanceOfType).ToArray();
    public T GetComponentInChildren<T>() => Tree(false).OfType<T>().FirstOrDefault();

    /// <summary>
    /// The whole name must match; Unity also reads a name containing '/' as a path through the
    /// hierarchy, as does Transform.Find, which here checks direct children by name only.
    /// </summary>
    public static GameObject Find(string name) => Engine.scene.FirstOrDefault(go => go.name == name && go.activeInHierarchy);
    public static GameObject FindGameObjectWithTag(string tag) => Engine.scene.FirstOrDefault(go => go.tag == tag && go.activeInHierarchy);
}

public class Component : Object
{
    internal bool awoken, started;
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public string tag { get => gameObject.tag; set => gameObject.tag = value; }
    public override string name { get => gameObject?.name; set => gameObject.name = value; }

    public bool CompareTag(string t) => gameObject.tag == t;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T[] GetComponents<T>() => gameObject.GetComponents<T>();
    public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    public Component GetComponentInChildren(System.Type type, bool includeInactive = false) => gameObject.GetComponentInChildren(type, includeInactive);
    public Component[] GetComponentsInChildren(System.Type type, bool includeInactive = false) => gameObject.GetComponentsInChildren(type, includeInactive);
}

public class Behaviour : Component
{
    public bool enabled = true;
}

/// <summary>Base of game scripts; their messages (Awake, Start, Update, ...) are found by name.</summary>
public class MonoBehaviour : Behaviour
{
    public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time);
    public void CancelInvoke() => Engine.CancelInvokes(this);
    public void CancelInvoke(string methodName) => Engine.CancelInvokes(this, methodName);
    public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    public void StopAllCoroutines() => Engine.StopCoroutines(this);
}

/// <summary>World position is the parent's plus the local one; rotation is an angle about z.</summary>
public class Transform : Component, IEnumerable
{
    private Transform parentTransform;
    internal readonly List<Transform> children = new List<Transform>();
    public Vector3 localPosition;
    public Quaternion rotation;
    public Vector3 localScale = Vector3.one;

    public Vector3 position
    {
        // The parent's rotation and scale do not apply here, unlike Unity, where a rotated or
        // scaled parent turns and stretches the child's local offset.
        get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
        set => localPosition = parentTransform == null ? value : value - parentTransform.position;
    }
    public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation.eulerAngles = value; }
    public Vector3 up => Direction(90);
    public Vector3 right => Direction(0);
    private Vector3 Direction(float offset)
    {
        float a = (rotation.eulerAngles.z + offset) * Mathf.Deg2Rad;
        return new Vector3(System.MathF.Cos(a), System.MathF.Sin(a), 0);
    }

    /// <summary>
    /// Only the z part of euler is used; Unity also rotates about x and y.
    /// </summary>
    public void Rotate(Vector3 euler) => eulerAngles += new Vector3(0, 0, euler.z);

    public void RotateAround(Vector3 point, Vector3 axis, float angle)
    {
        if (axis.z < 0) angle = -angle;
        float a = angle * Mathf.Deg2Rad, c = System.MathF.Cos(a), s = System.MathF.Sin(a);
        Vector3 p = position, d = p - point;
        position = new Vector3(point.x + d.x * c - d.y * s, point.y + d.x * s + d.y * c, p.z);
        eulerAngles += new Vector3(0, 0, angle);
    }

    public Transform parent => parentTransform;
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];
    public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    public Transform Find(string n) => children.FirstOrDefault(child => child.name == n);

    /// <summary>Keeps the world position; a child of a prefab leaves the scene.</summary>
    public void SetParent(Transform p)
    {
        Vector3 world = position;
        Link(p);
        position = world;
        if (p != null && !p.gameObject.inScene && gameObject.inScene) Engine.LeaveScene(gameObject);
        else Engine.Wake(gameObject);
    }

    internal void Link(Transform p)
    {
        parentTransform?.children.Remove(this);
        parentTransform = p;
        p?.children.Add(this);
    }
}
