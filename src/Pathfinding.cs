using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// A* over the cells of the active room's minimap: a cell that holds a tile is walkable.
/// </summary>
public class Pathfinding : MonoBehaviour
{
    public static Pathfinding Instance;
    private Tilemap map;
    private HashSet<Vector3Int> walkable;

    void Awake() {
        Instance = this;
    }

    public void generateArray(Tilemap tilemap) {
        map = tilemap;
        walkable = new HashSet<Vector3Int>();
        BoundsInt bounds = tilemap.cellBounds;
        for (int x = bounds.xMin; x < bounds.xMax; x++) {
            for (int y = bounds.yMin; y < bounds.yMax; y++) {
                if (tilemap.HasTile(new Vector3Int(x, y, 0))) {
                    walkable.Add(new Vector3Int(x, y, 0));
                }
            }
        }
    }

    /// <summary>
    /// The corners of the cells from the one after start to the goal's; empty when there is no
    /// way or no grid yet. Diagonal steps are taken only when allowed, and never past a wall's
    /// corner.
    /// </summary>
    public List<Vector2> findVectorPath(Vector2 from, Vector2 to, bool diagonals) {
        List<Vector2> path = new List<Vector2>();
        if (walkable == null) {
            return path;
        }
        Vector3Int start = map.WorldToCell(from);
        Vector3Int goal = map.WorldToCell(to);
        if (!walkable.Contains(start) || !walkable.Contains(goal)) {
            return path;
        }
        Dictionary<Vector3Int, int> cost = new Dictionary<Vector3Int, int>();
        Dictionary<Vector3Int, Vector3Int> cameFrom = new Dictionary<Vector3Int, Vector3Int>();
        List<Vector3Int> open = new List<Vector3Int>();
        HashSet<Vector3Int> closed = new HashSet<Vector3Int>();
        cost[start] = 0;
        open.Add(start);
        while (open.Count > 0) {
            Vector3Int current = open[0];
            foreach (Vector3Int cell in open) {
                if (cost[cell] + distance(cell, goal) < cost[current] + distance(current, goal)) {
                    current = cell;
                }
            }
            if (current == goal) {
                for (Vector3Int cell = goal; cell != start; cell = cameFrom[cell]) {
                    path.Insert(0, map.CellToWorld(cell));
                }
                return path;
            }
            open.Remove(current);
            closed.Add(current);
            for (int dx = -1; dx <= 1; dx++) {
                for (int dy = -1; dy <= 1; dy++) {
                    Vector3Int next = new Vector3Int(current.x + dx, current.y + dy, 0);
                    if (next == current || closed.Contains(next) || !walkable.Contains(next)) {
                        continue;
                    }
                    if (dx != 0 && dy != 0 && (!diagonals || !walkable.Contains(new Vector3Int(current.x + dx, current.y, 0)) || !walkable.Contains(new Vector3Int(current.x, current.y + dy, 0)))) {
                        continue;
                    }
                    int nextCost = cost[current] + distance(current, next);
                    if (!cost.ContainsKey(next) || nextCost < cost[next]) {
                        cost[next] = nextCost;
                        cameFrom[next] = current;
                        if (!open.Contains(next)) {
                            open.Add(next);
                        }
                    }
                }
            }
        }
        return path;
    }

    /// <summary>
    /// 10 a straight step and 14 a diagonal one, as if every diagonal step were allowed.
    /// </summary>
    private int distance(Vector3Int a, Vector3Int b) {
        int dx = Mathf.Abs(a.x - b.x);
        int dy = Mathf.Abs(a.y - b.y);
        return 14 * Mathf.Min(dx, dy) + 10 * Mathf.Abs(dx - dy);
    }
}
