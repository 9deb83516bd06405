// A stand-in for the Unity engine: tiles and tilemaps with cells of size 1 from the transform's position.
using System.Collections.Generic;

namespace UnityEngine.Tilemaps;

public class TileBase : Object { }

public class Tile : TileBase { }

public class Tilemap : Component
{
    private Dictionary<Vector3Int, TileBase> tiles = new Dictionary<Vector3Int, TileBase>();

    /// <summary>The smallest box holding every tile; xMax and yMax are exclusive.</summary>
    public BoundsInt cellBounds
    {
        get
        {
            if (tiles.Count == 0) return new BoundsInt();
            var b = new BoundsInt { xMin = int.MaxValue, yMin = int.MaxValue, xMax = int.MinValue, yMax = int.MinValue };
            foreach (Vector3Int c in tiles.Keys)
            {
                b.xMin = Mathf.Min(b.xMin, c.x); b.xMax = Mathf.Max(b.xMax, c.x + 1);
                b.yMin = Mathf.Min(b.yMin, c.y); b.yMax = Mathf.Max(b.yMax, c.y + 1);
            }
            return b;
        }
    }

    public bool HasTile(Vector3Int cell) => tiles.ContainsKey(cell);

    public T GetTile<T>(Vector3Int cell) where T : TileBase
        => tiles.TryGetValue(cell, out TileBase t) ? t as T : null;

    /// <summary>A null tile clears the cell.</summary>
    public void SetTile(Vector3Int cell, TileBase tile)
    {
        if (tile == null) tiles.Remove(cell); else tiles[cell] = tile;
    }

    /// <summary>Floors (world - position) in x and y; cells lie on z = 0.</summary>
    public Vector3Int WorldToCell(Vector3 world)
    {
        Vector3 p = world - transform.position;
        return new Vector3Int((int)System.MathF.Floor(p.x), (int)System.MathF.Floor(p.y), 0);
    }

    public Vector3 CellToWorld(Vector3Int cell) => transform.position + new Vector3(cell.x, cell.y, cell.z);
}
