// A stand-in for the Unity engine: the scene, the frame loop, time, messages, invokes, coroutines,
// destroys, Instantiate's copy and the scene file's field setter.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Activator = System.Activator;
using Array = System.Array;
using Type = System.Type;

namespace UnityEngine;

public static class Time
{
    private static float scale = 1;
    public static float time => (float)Engine.now;
    public static float deltaTime { get; internal set; }
    public static float unscaledDeltaTime { get; internal set; }
    public static float timeScale { get => scale; set => scale = value < 0 ? 0 : value; }
}

public sealed class WaitForSeconds { internal readonly float t; public WaitForSeconds(float seconds) { t = seconds; } }

public sealed class WaitForSecondsRealtime { internal readonly float t; public WaitForSecondsRealtime(float seconds) { t = seconds; } }

public sealed class Coroutine
{
    internal MonoBehaviour owner;
    internal IEnumerator routine;
    internal object wait;
    internal double until;
    internal int frame;
    internal bool dead;
    internal Coroutine() { }
}

/// <summary>Stand-in-only calls that play Unity's part.</summary>
public static class Engine
{
    private const double Step = 0.02, Eps = 1e-6;
    private const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    internal static readonly List<GameObject> scene = new List<GameObject>();
    internal static double now, real;
    private static int frame;
    private static readonly List<(MonoBehaviour owner, string method, double due)> invokes = new List<(MonoBehaviour, string, double)>();
    private static readonly List<Coroutine> routines = new List<Coroutine>();
    private static readonly List<(Object obj, double due)> destroys = new List<(Object, double)>();
    private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
    private static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();

    /// <summary>A GameObject outside the scene: not found, not ticked, no Awake.</summary>
    public static GameObject Prefab(string name) => new GameObject(name, false);

    /// <summary>One frame of 0.02 s.</summary>
    public static void Frame()
    {
        frame++;
        // Every frame is exactly 0.02 unscaled seconds in this stub, whereas Unity measures real
        // frame time; deltaTime is that step times timeScale, so a timeScale of 0.5 gives 0.01.
        Time.deltaTime = (float)Step * Time.timeScale;
        Time.unscaledDeltaTime = (float)Step;
        now += Step * Time.timeScale;
        real += Step;
        foreach (MonoBehaviour b in Behaviours())
            if (!b.started && Runnable(b)) { b.started = true; Send(b, "Start"); }
        // FixedUpdate and the physics step run exactly once per frame here and are skipped at
        // timeScale 0; Unity runs them as many times as whole fixed steps fit into the elapsed
        // scaled time, which can be none or several.
        if (Time.timeScale > 0) { Tick("FixedUpdate"); Physics2D.Simulate(Time.deltaTime); }
        Tick("Update");
        // Any yielded value other than WaitForSeconds and WaitForSecondsRealtime resumes the
        // coroutine on the next frame in this stub, including a yielded Coroutine, which Unity
        // instead waits on until it finishes.
        foreach (Coroutine co in routines.ToArray())
        {
            if (co.dead) continue;
            if (!Object.Alive(co.owner) || !co.owner.gameObject.activeInHierarchy) co.dead = true;
            else if (co.wait is WaitForSeconds ? now + Eps >= co.until : co.wait is WaitForSecondsRealtime ? real + Eps >= co.until : frame > co.frame) Advance(co);
        }
        routines.RemoveAll(co => co.dead);
        foreach (var i in invokes.OrderBy(i => i.due).ToList())
            if (i.due <= now + Eps && invokes.Remove(i) && Object.Alive(i.owner))
            {
                if (FindMethod(i.owner.GetType(), i.method) == null) System.Console.WriteLine("[invoke] no method " + i.method + " on " + i.owner.GetType().Name);
                else Send(i.owner, i.method);
            }
        foreach (var d in destroys.ToArray())
            if (d.due <= now + Eps && destroys.Remove(d)) DestroyNow(d.obj);
    }

    /// <summary>Frames until that many unscaled seconds have passed.</summary>
    public static void Run(float seconds)
    {
        for (long i = (long)System.Math.Round(seconds / Step); i > 0; i--) Frame();
    }

    /// <summary>Empties the scene and the schedules, time back to 0. For tests.</summary>
    public static void Reset()
    {
        foreach (GameObject go in scene)
        {
            go.destroyed = true;
            foreach (Component c in go.components) c.destroyed = true;
        }
        scene.Clear(); invokes.Clear(); routines.Clear(); destroys.Clear();
        now = real = 0;
        frame = 0;
        Time.timeScale = 1;
        Time.deltaTime = Time.unscaledDeltaTime = 0;
        Physics2D.queriesStartInColliders = true;
        Physics2D.ResetContacts();
    }

    /// <summary>Sets a serialised field by name, as a scene file does.</summary>
    public static void Set(object target, string field, object value)
    {
        FieldInfo f = null;
        for (Type t = target.GetType(); f == null && t != null; t = t.BaseType)
        {
            f = t.GetField(field, All);
            if (f != null && !f.IsPublic && !f.IsDefined(typeof(SerializeField))) f = null;
            f ??= t.GetField("<" + field + ">k__BackingField", All);
        }
        if (f == null) throw new System.ArgumentException(target.GetType().Name + " has no serialised field " + field);
        f.SetValue(target, ConvertTo(value, f.FieldType));
    }

    private static object ConvertTo(object v, Type type)
    {
        type = System.Nullable.GetUnderlyingType(type) ?? type;
        if (v == null || type.IsInstanceOfType(v)) return v;
        if (type.IsEnum) return v is string s ? System.Enum.Parse(type, s) : System.Enum.ToObject(type, v);
        if (!(v is IEnumerable items) || v is string) return System.Convert.ChangeType(v, type, System.Globalization.CultureInfo.InvariantCulture);
        Type elem = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
        var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elem));
        foreach (object item in items) list.Add(ConvertTo(item, elem));
        if (!type.IsArray) return list;
        var array = Array.CreateInstance(elem, list.Count);
        list.CopyTo(array, 0);
        return array;
    }

    // Messages: the most derived method of that name, private ones too.

    private static List<MonoBehaviour> Behaviours()
        => scene.SelectMany(go => go.components).OfType<MonoBehaviour>().ToList();

    private static bool Runnable(MonoBehaviour b)
        => b.enabled && b.awoken && !b.destroyed && b.gameObject.inScene && b.gameObject.activeInHierarchy;

    private static void Tick(string message)
    {
        foreach (MonoBehaviour b in Behaviours()) if (b.started && Runnable(b)) Send(b, message);
    }

    private static MethodInfo FindMethod(Type type, string name)
    {
        if (methods.TryGetValue((type, name), out MethodInfo m)) return m;
        for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
            m = t.GetMethods(All).FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
        return methods[(type, name)] = m;
    }

    internal static void Send(MonoBehaviour b, string message, object arg = null)
    {
        MethodInfo m = FindMethod(b.GetType(), message);
        try { m?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : new[] { arg }, null); }
        catch (System.Exception e) { Report(e); }
    }

    /// <summary>One line: the exception and its top frame outside the .NET library.</summary>
    private static void Report(System.Exception e) => System.Console.WriteLine("[exception] " + e.GetType().Name + ": " + e.Message + " "
        + e.StackTrace?.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => !l.StartsWith("at System.")));

    internal static void Awake(Component c)
    {
        if (c.awoken) return;
        c.awoken = true;
        // Only Awake is sent; Unity also sends OnEnable right after Awake to an enabled behaviour
        // on an active object, which this stub never does.
        if (c is MonoBehaviour b) Send(b, "Awake");
    }

    /// <summary>Runs the pending Awakes of a scene object and its children that are now active.</summary>
    internal static void Wake(GameObject go)
    {
        if (!go.inScene || go.destroyed || !go.activeInHierarchy) return;
        foreach (Component c in go.components.ToArray()) if (!c.destroyed) Awake(c);
        foreach (Transform child in go.transform) Wake(child.gameObject);
    }

    internal static void LeaveScene(GameObject go)
    {
        go.inScene = false;
        scene.Remove(go);
        foreach (Transform child in go.transform) LeaveScene(child.gameObject);
    }

    // Invokes, coroutines, destroys.

    internal static void AddInvoke(MonoBehaviour owner, string method, float t) => invokes.Add((owner, method, now + t));

    internal static void CancelInvokes(MonoBehaviour owner, string method = null) => invokes.RemoveAll(i => ReferenceEquals(i.owner, owner) && (method == null || i.method == method));

    internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
    {
        if (!Object.Alive(owner) || !owner.gameObject.activeInHierarchy)
        {
            System.Console.WriteLine("[coroutine] " + owner.name + " is inactive: coroutine not started");
            return null;
        }
        var co = new Coroutine { owner = owner, routine = routine };
        routines.Add(co);
        Advance(co);
        return co;
    }

    internal static void StopCoroutines(MonoBehaviour owner)
    {
        foreach (Coroutine co in routines) if (ReferenceEquals(co.owner, owner)) co.dead = true;
    }

    internal static void StopInactiveCoroutines()
    {
        foreach (Coroutine co in routines) if (!co.owner.gameObject.activeInHierarchy) co.dead = true;
    }

    private static void Advance(Coroutine co)
    {
        try { co.dead = !co.routine.MoveNext(); }
        catch (System.Exception e) { Report(e); co.dead = true; }
        if (co.dead) return;
        co.wait = co.routine.Current;
        co.frame = frame;
        if (co.wait is WaitForSeconds w) co.until = now + w.t;
        if (co.wait is WaitForSecondsRealtime r) co.until = real + r.t;
    }

    internal static void ScheduleDestroy(Object obj, float t)
    {
        if (Object.Alive(obj)) destroys.Add((obj, now + t));
    }

    private static void DestroyNow(Object obj)
    {
        // Destroying a Transform is silently ignored here, where Unity logs an error and keeps it.
        if (!Object.Alive(obj) || obj is Transform) return;
        // No OnDestroy message reaches the destroyed behaviours in this stub, unlike Unity, which
        // sends OnDestroy to them.
        obj.destroyed = true;
        if (obj is Component c) c.gameObject.components.Remove(c);
        if (!(obj is GameObject go)) return;
        foreach (Transform child in go.transform) DestroyNow(child.gameObject);
        foreach (Component part in go.components) part.destroyed = true;
        go.transform.Link(null);
        scene.Remove(go);
    }

    // Instantiate: copies the hierarchy, then the serialised fields, pointing references inside it at the copies.

    internal static T Clone<T>(T original, Vector3 position, Quaternion rotation) where T : Object
    {
        GameObject source = original as GameObject ?? (original as Component)?.gameObject;
        if (!Object.Alive(source)) throw new System.ArgumentException("Instantiate needs a live GameObject or Component");
        var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
        GameObject copy = CopyTree(source, null, map);
        copy.transform.position = position;
        copy.transform.rotation = rotation;
        foreach (var pair in map)
            if (pair.Key is Component c && !(c is Transform))
                foreach (FieldInfo f in SerialFields(c.GetType())) f.SetValue(pair.Value, CopyValue(f.GetValue(c), map));
        Wake(copy);
        return (T)map[original];
    }

    private static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
    {
        var go = new GameObject(parent == null ? source.name + "(Clone)" : source.name) { tag = source.tag, layer = source.layer };
        go.activeFlag = source.activeSelf;
        map[source] = go;
        map[source.transform] = go.transform;
        go.transform.Link(parent);
        go.transform.localPosition = source.transform.localPosition;
        go.transform.rotation = source.transform.rotation;
        go.transform.localScale = source.transform.localScale;
        foreach (Component c in source.components)
        {
            if (c is Transform) continue;
            var n = (Component)Activator.CreateInstance(c.GetType(), true);
            go.Attach(n, false);
            map[c] = n;
        }
        foreach (Transform child in source.transform) CopyTree(child.gameObject, go.transform, map);
        return go;
    }

    private static object CopyValue(object v, Dictionary<Object, Object> map)
    {
        switch (v)
        {
            case null: return null;
            case Object o: return map.TryGetValue(o, out Object copy) ? copy : o;
            case Array a:
                var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) array.SetValue(CopyValue(a.GetValue(i), map), i);
                return array;
            case IList l:
                var list = (IList)Activator.CreateInstance(v.GetType());
                foreach (object item in l) list.Add(CopyValue(item, map));
                return list;
            case IDictionary _: return Activator.CreateInstance(v.GetType(), v);
        }
        Type t = v.GetType();
        if (t.IsPrimitive || t.IsEnum || t.Assembly == typeof(object).Assembly || t.Assembly == typeof(Object).Assembly) return v;
        object clone = typeof(object).GetMethod("MemberwiseClone", All).Invoke(v, null); // a [Serializable] class or struct of the game
        foreach (FieldInfo f in t.GetFields(All & ~BindingFlags.DeclaredOnly))
            if (f.IsPublic || f.IsDefined(typeof(SerializeField))) f.SetValue(clone, CopyValue(f.GetValue(v), map));
        return clone;
    }

    /// <summary>What a scene saves: the engine components' own state, the game's public or [SerializeField] fields.</summary>
    private static FieldInfo[] SerialFields(Type type)
    {
        if (fields.TryGetValue(type, out FieldInfo[] found)) return found;
        var list = new List<FieldInfo>();
        for (Type t = type; t != typeof(Component); t = t.BaseType)
            list.AddRange(t.GetFields(All).Where(f => !f.IsDefined(typeof(System.NonSerializedAttribute))
                && (t.Assembly == typeof(Object).Assembly || (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && Storable(f.FieldType))));
        return fields[type] = list.ToArray();
    }

    private static bool Storable(Type t)
    {
        if (t.IsArray) return t.GetArrayRank() == 1 && Storable(t.GetElementType());
        if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Storable(t.GetGenericArguments()[0]);
        return t.IsPrimitive || t.IsEnum || t == typeof(string) || t.Assembly == typeof(Object).Assembly
            || t.Assembly != typeof(object).Assembly && t.IsDefined(typeof(System.SerializableAttribute), false);
    }

    /// <summary>The game's serialised arrays and lists start empty, as after loading a scene.</summary>
    internal static void EmptySerializedCollections(Component c)
    {
        foreach (FieldInfo f in SerialFields(c.GetType()))
            if (f.DeclaringType.Assembly != typeof(Object).Assembly && f.GetValue(c) == null && (f.FieldType.IsArray || f.FieldType.IsGenericType))
                f.SetValue(c, f.FieldType.IsArray ? Array.CreateInstance(f.FieldType.GetElementType(), 0) : Activator.CreateInstance(f.FieldType));
    }
}
