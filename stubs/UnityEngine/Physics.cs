// A stand-in for the Unity engine: 2D bodies, circle and box colliders, ray and circle queries,
// and collision-enter messages. Bodies move by their velocity; nothing is pushed apart.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public class Rigidbody2D : Component
{
    public Vector2 velocity;
    public float angularVelocity;
    public float drag;
    public Vector2 position
    {
        get => transform.position;
        set => transform.position = new Vector3(value.x, value.y, transform.position.z);
    }
}

/// <summary>Centred on its transform's position; boxes ignore rotation.</summary>
public abstract class Collider2D : Behaviour
{
    private static int count;
    internal readonly int id = ++count;
    internal Vector2 centre => transform.position;
    internal abstract bool Contains(Vector2 p);
    internal abstract float DistanceTo(Vector2 p);
    /// <summary>Distance along a unit ray to where it enters, or -1 when it misses.</summary>
    internal abstract float RayEntry(Vector2 origin, Vector2 dir);
}

public class CircleCollider2D : Collider2D
{
    public float radius = 0.5f;
    internal override bool Contains(Vector2 p) => (p - centre).sqrMagnitude <= radius * radius;
    internal override float DistanceTo(Vector2 p) => Mathf.Max(0, (p - centre).magnitude - radius);
    internal override float RayEntry(Vector2 o, Vector2 d)
    {
        Vector2 m = o - centre;
        float b = m.x * d.x + m.y * d.y, c = m.sqrMagnitude - radius * radius;
        if (c <= 0) return 0;
        float disc = b * b - c;
        if (b > 0 || disc < 0) return -1;
        return -b - System.MathF.Sqrt(disc);
    }
}

public class BoxCollider2D : Collider2D
{
    public Vector2 size = new Vector2(1, 1);
    internal Vector2 min => centre - size / 2;
    internal Vector2 max => centre + size / 2;
    internal override bool Contains(Vector2 p) => p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y;
    internal override float DistanceTo(Vector2 p)
    {
        Vector2 lo = min, hi = max;
        var closest = new Vector2(Mathf.Max(lo.x, Mathf.Min(p.x, hi.x)), Mathf.Max(lo.y, Mathf.Min(p.y, hi.y)));
        return (p - closest).magnitude;
    }
    internal override float RayEntry(Vector2 o, Vector2 d)
    {
        float near = 0, far = float.PositiveInfinity;
        if (!Slab(o.x, d.x, min.x, max.x, ref near, ref far) || !Slab(o.y, d.y, min.y, max.y, ref near, ref far)) return -1;
        return near;
    }
    private static bool Slab(float o, float d, float lo, float hi, ref float near, ref float far)
    {
        if (Mathf.Abs(d) < 1e-9f) return o >= lo && o <= hi;
        float t1 = (lo - o) / d, t2 = (hi - o) / d;
        near = Mathf.Max(near, Mathf.Min(t1, t2));
        far = Mathf.Min(far, Mathf.Max(t1, t2));
        return near <= far;
    }
}

public struct RaycastHit2D
{
    public Collider2D collider;
    public float distance;
}

public class Collision2D
{
    /// <summary>The other object.</summary>
    public GameObject gameObject;
    /// <summary>This object's velocity minus the other's.</summary>
    public Vector2 relativeVelocity;
}

public static class Physics2D
{
    public static bool queriesStartInColliders = true;
    private static HashSet<(int, int)> contacts = new HashSet<(int, int)>();

    internal static void ResetContacts() => contacts = new HashSet<(int, int)>();

    private static List<Collider2D> Colliders(int layerMask) => Engine.scene.Where(go => go.activeInHierarchy && ((1 << go.layer) & layerMask) != 0)
        .SelectMany(go => go.components).OfType<Collider2D>().Where(c => c.enabled).ToList();

    /// <summary>
    /// A layerMask of -1 includes every layer here, while Unity's default for Raycast and
    /// OverlapCircleAll skips the Ignore Raycast layer.
    /// </summary>
    public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = -1)
    {
        var hit = new RaycastHit2D();
        Vector2 d = direction.normalized;
        if (d == Vector2.zero) return hit;
        foreach (Collider2D c in Colliders(layerMask))
        {
            if (!queriesStartInColliders && c.Contains(origin)) continue;
            float t = c.RayEntry(origin, d);
            if (t >= 0 && t <= distance && (hit.collider == null || t < hit.distance))
                hit = new RaycastHit2D { collider = c, distance = t };
        }
        return hit;
    }

    public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = -1)
        => Colliders(layerMask).Where(c => c.DistanceTo(point) <= radius).ToArray();

    private static Rigidbody2D BodyOf(Collider2D c)
    {
        for (Transform t = c.transform; t != null; t = t.parent)
            if (t.GetComponent<Rigidbody2D>() is Rigidbody2D b) return b;
        return null;
    }

    private static bool Overlap(Collider2D a, Collider2D b)
    {
        if (a is CircleCollider2D ca) return b.DistanceTo(a.centre) < ca.radius;
        if (b is CircleCollider2D) return Overlap(b, a);
        var x = (BoxCollider2D)a;
        var y = (BoxCollider2D)b;
        return x.min.x < y.max.x && y.min.x < x.max.x && x.min.y < y.max.y && y.min.y < x.max.y;
    }

    /// <summary>One step: bodies move, then colliders that begin to overlap get OnCollisionEnter2D.</summary>
    internal static void Simulate(float dt)
    {
        foreach (Rigidbody2D body in Engine.scene.Where(go => go.activeInHierarchy).SelectMany(go => go.components).OfType<Rigidbody2D>().ToList())
        {
            // No gravity acts on bodies in this stub, while a Unity Rigidbody2D falls under
            // gravity unless its gravityScale is 0 or it is kinematic or static.
            body.velocity *= 1f / (1f + dt * body.drag);
            body.position += body.velocity * dt;
            body.transform.Rotate(new Vector3(0, 0, body.angularVelocity * dt));
        }
        List<Collider2D> all = Colliders(-1);
        List<Rigidbody2D> bodies = all.ConvertAll(BodyOf);
        var touching = new HashSet<(int, int)>();
        var enters = new List<(int, int)>();
        for (int i = 0; i < all.Count; i++)
            for (int j = i + 1; j < all.Count; j++)
            {
                if (all[i].gameObject == all[j].gameObject || bodies[i] == bodies[j] || !Overlap(all[i], all[j])) continue;
                var key = (System.Math.Min(all[i].id, all[j].id), System.Math.Max(all[i].id, all[j].id));
                touching.Add(key);
                if (!contacts.Contains(key)) enters.Add((i, j));
            }
        contacts = touching;
        foreach (var (i, j) in enters)
        {
            Vector2 vi = bodies[i]?.velocity ?? Vector2.zero, vj = bodies[j]?.velocity ?? Vector2.zero;
            Deliver(all[i].gameObject, new Collision2D { gameObject = all[j].gameObject, relativeVelocity = vi - vj });
            Deliver(all[j].gameObject, new Collision2D { gameObject = all[i].gameObject, relativeVelocity = vj - vi });
        }
    }

    private static void Deliver(GameObject go, Collision2D collision)
    {
        if (!go.destroyed && go.activeInHierarchy)
            foreach (MonoBehaviour m in go.components.OfType<MonoBehaviour>().ToList()) Engine.Send(m, "OnCollisionEnter2D", collision);
    }
}
