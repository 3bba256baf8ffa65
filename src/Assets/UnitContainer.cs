/*
 * Indexes attackable units by x position in buckets 5 units wide, so range queries scan only the
 * buckets that a strip of x values covers; a flat list serves whole-population queries. Add,
 * Remove and Update keep three structures in step: the bucket lists, the map from each unit to its
 * bucket number, and the flat list. Positions are not watched. A caller must call Update after a
 * unit moves, or the unit stays in its old bucket and range queries can miss it. Range queries
 * first keep units inside exact x bounds, then apply their own owner and distance tests.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitContainer
{
    /// <summary>
    /// Bucket width in world x units; bucket n covers x from 5n up to, but not including, 5(n + 1).
    /// </summary>
    private const float CellSize = 5f;

    private readonly Dictionary<int, List<Attackable>> cells = new Dictionary<int, List<Attackable>>();
    private readonly Dictionary<Attackable, int> unitCell = new Dictionary<Attackable, int>();
    private readonly List<Attackable> units = new List<Attackable>();

    private static int GetCell(float x)
    {
        // Floors rather than truncates, so negative x lands in the right bucket: x = -0.1 gives
        // bucket -1 and x = 7.5 gives bucket 1.
        return Mathf.FloorToInt(x / CellSize);
    }

    public void Add(Attackable attackable)
    {
        // Null units and units already present are ignored, so adding twice never duplicates a
        // unit in its bucket or in the flat list.
        if (attackable == null || unitCell.ContainsKey(attackable))
            return;
        int cell = GetCell(attackable.Position.x);
        GetCellList(cell).Add(attackable);
        unitCell.Add(attackable, cell);
        units.Add(attackable);
    }

    public void Remove(Attackable attackable)
    {
        int cell;
        if (attackable == null || !unitCell.TryGetValue(attackable, out cell))
            return;
        // Uses the stored bucket, not the current position, so removal works even if the unit
        // moved without an Update.
        cells[cell].Remove(attackable);
        unitCell.Remove(attackable);
        units.Remove(attackable);
    }

    public void Update(Attackable attackable)
    {
        int oldCell;
        if (!unitCell.TryGetValue(attackable, out oldCell))
            return;
        // Moves the unit only when its x has crossed a bucket boundary; units that were never
        // added are ignored.
        int cell = GetCell(attackable.Position.x);
        if (cell == oldCell)
            return;
        cells[oldCell].Remove(attackable);
        GetCellList(cell).Add(attackable);
        unitCell[attackable] = cell;
    }

    private List<Attackable> GetCellList(int cell)
    {
        List<Attackable> list;
        // Creates a bucket list on first use; emptied lists stay in the map.
        if (!cells.TryGetValue(cell, out list))
        {
            list = new List<Attackable>();
            cells.Add(cell, list);
        }
        return list;
    }

    /// <summary>
    /// Yields units whose x lies in [left, right], both ends inclusive. Each bucket is read from a
    /// ToArray snapshot, so a caller may add or remove units while iterating. E.g. left 3 and right
    /// 12 scan buckets 0 to 2 and drop units at x 1 or x 14.
    /// </summary>
    private IEnumerable<Attackable> InStrip(float left, float right)
    {
        int from = GetCell(left);
        int to = GetCell(right);
        for (int cell = from; cell <= to; cell++)
        {
            List<Attackable> list;
            if (!cells.TryGetValue(cell, out list))
                continue;
            foreach (var attackable in list.ToArray())
            {
                if (attackable == null)
                    continue;
                float x = attackable.Position.x;
                if (x >= left && x <= right)
                    yield return attackable;
            }
        }
    }

    public List<Attackable> GetAllUnits()
    {
        // Purges null entries from the flat list, then returns a new copy that the caller may
        // change freely.
        units.RemoveAll(x => x == null);
        return new List<Attackable>(units);
    }

    public List<Attackable> GetAllUnitsForPlayer(PlayerClass player)
    {
        var result = new List<Attackable>();
        foreach (var attackable in units)
        {
            if (attackable != null && attackable.player == player)
                result.Add(attackable);
        }
        return result;
    }

    /// <summary>
    /// Scans the flat list, not the buckets; the given player's IsEnemy decides for each unit's
    /// owner.
    /// </summary>
    public List<Attackable> GetEnemies(PlayerClass player)
    {
        var result = new List<Attackable>();
        foreach (var attackable in units)
        {
            if (attackable != null && player.IsEnemy(attackable.player))
                result.Add(attackable);
        }
        return result;
    }

    public List<Attackable> GetEnemiesInRange(Attackable attackable, float range)
    {
        var result = new List<Attackable>();
        Vector3 position = attackable.Position;
        // The strip reaches range on each side of the unit's x; full 3D distance then drops units
        // that are close in x but far in y or z. The unit itself is excluded.
        foreach (var other in InStrip(position.x - range, position.x + range))
        {
            if (other != attackable && attackable.player.IsEnemy(other.player) && Vector3.Distance(position, other.Position) <= range)
                result.Add(other);
        }
        return result;
    }

    public List<Attackable> GetAttackablesInRange(Player player, Vector3 position, float range)
    {
        var result = new List<Attackable>();
        foreach (var other in InStrip(position.x - range, position.x + range))
        {
            // Matches on the owner's Player value and skips units with no owner.
            if (other.player != null && other.player.player == player && Vector3.Distance(position, other.Position) <= range)
                result.Add(other);
        }
        return result;
    }

    public List<Attackable> GetAttackablesInRange(IEnumerable<PlayerClass> players, Vector3 position, float range)
    {
        // Copies the owners into a set, so each candidate's check is a hash lookup.
        var owners = new HashSet<PlayerClass>(players);
        var result = new List<Attackable>();
        foreach (var other in InStrip(position.x - range, position.x + range))
        {
            if (owners.Contains(other.player) && Vector3.Distance(position, other.Position) <= range)
                result.Add(other);
        }
        return result;
    }

    public List<Attackable> GetAttackablesInRangeAllPlayers(Vector3 position, float leftDistance, float rightDistance)
    {
        // Uses separate left and right extents and applies no owner or distance test beyond the x
        // strip.
        return new List<Attackable>(InStrip(position.x - leftDistance, position.x + rightDistance));
    }

    public List<Attackable> GetAttackablesInRangeFrontBack(Player player, Attackable attackable, float front, float back)
    {
        Vector3 position = attackable.Position;
        // Facing comes from the unit's actual movement direction when it has a graph traveler,
        // else from its owner's default direction. A right-facing unit at x 10 with front 6 and
        // back 2 scans x 8 to 16; a left-facing one scans x 4 to 12. Only the strip is tested, not
        // distance.
        bool right = attackable.graphTraveler != null
            ? attackable.graphTraveler.RealDirection.x >= 0
            : attackable.player.DefaultDirection == GraphDirection.Right;
        float left = right ? back : front;
        float rightRange = right ? front : back;
        var result = new List<Attackable>();
        foreach (var other in InStrip(position.x - left, position.x + rightRange))
        {
            if (other != attackable && other.player != null && other.player.player == player)
                result.Add(other);
        }
        return result;
    }

    public List<Attackable> FindAllMonsters(Player player, MonsterKind monsterKind)
    {
        var result = new List<Attackable>();
        // Scans the flat list for units that have a monster, belong to the given player and match
        // the kind.
        foreach (var attackable in units)
        {
            if (attackable != null && attackable.monster != null && attackable.player != null
                && attackable.player.player == player && attackable.monster.MonsterKind == monsterKind)
                result.Add(attackable);
        }
        return result;
    }
}
