// Stand-in: a small working replacement of the unit-formation library that
// FormationsController calls, written from its callers. Not the original library.
using UnityEngine;
using System.Collections.Generic;

// A formation lays out places as offsets from its pivot, facing +z.
public interface IFormation
{
    List<Vector3> GetPositions(int unitCount);
}

// Shared layout for the row-based shapes.
internal static class FormationRows
{
    // Rows going back in -z, row r holding rowWidth(r) places `spacing` apart, centred in x.
    // centerUnits: an incomplete last row is centred, else it keeps the full row's left places.
    public static List<Vector3> Lay(int unitCount, System.Func<int, int> rowWidth, float spacing, bool centerUnits, bool pivotInMiddle)
    {
        var places = new List<Vector3>();
        for (int row = 0; places.Count < unitCount; row++)
        {
            int full = Mathf.Max(1, rowWidth(row));
            int count = Mathf.Min(full, unitCount - places.Count);
            int width = centerUnits ? count : full;
            for (int j = 0; j < count; j++)
            {
                places.Add(new Vector3((j - (width - 1) / 2f) * spacing, 0f, -row * spacing));
            }
        }
        if (pivotInMiddle)
        {
            CentreInZ(places);
        }
        return places;
    }

    // Moves a shape whose front is at z 0 forward so its depth is centred on the pivot.
    public static void CentreInZ(List<Vector3> places)
    {
        float back = 0f;
        foreach (var p in places)
        {
            back = Mathf.Min(back, p.z);
        }
        for (int i = 0; i < places.Count; i++)
        {
            places[i] = places[i] + new Vector3(0f, 0f, -back / 2f);
        }
    }
}

// One row across x, centred on the pivot.
public class LineFormation : IFormation
{
    private readonly float spacing;
    public LineFormation(float spacing)
    {
        this.spacing = spacing;
    }

    public List<Vector3> GetPositions(int unitCount)
    {
        return FormationRows.Lay(unitCount, row => unitCount, spacing, true, false);
    }
}

// Places on an arc around the pivot, neighbours `spacing` apart; a part arc is centred on +z.
public class CircleFormation : IFormation
{
    private readonly float spacing;
    private readonly float angle;
    public CircleFormation(float spacing, float angle)
    {
        this.spacing = spacing;
        this.angle = Mathf.Min(angle, 360f);
    }

    public List<Vector3> GetPositions(int unitCount)
    {
        if (unitCount == 1 || angle <= 0f)
        {
            return new LineFormation(spacing).GetPositions(unitCount);
        }
        bool full = angle >= 360f;
        float step = full ? 360f / unitCount : angle / (unitCount - 1);
        // The chord between neighbours is spacing.
        float radius = spacing / (2f * Mathf.Sin(step * Mathf.Deg2Rad / 2f));
        float start = full ? 0f : -angle / 2f;
        var places = new List<Vector3>();
        for (int i = 0; i < unitCount; i++)
        {
            float a = (start + i * step) * Mathf.Deg2Rad;
            places.Add(new Vector3(Mathf.Sin(a) * radius, 0f, Mathf.Cos(a) * radius));
        }
        return places;
    }
}

// Rows of 1, 2, 3... places going back in -z, each centred.
public class TriangleFormation : IFormation
{
    private readonly float spacing;
    private readonly bool centerUnits;
    private readonly bool pivotInMiddle;
    public TriangleFormation(float spacing, bool centerUnits, bool pivotInMiddle)
    {
        this.spacing = spacing;
        this.centerUnits = centerUnits;
        this.pivotInMiddle = pivotInMiddle;
    }

    public List<Vector3> GetPositions(int unitCount)
    {
        return FormationRows.Lay(unitCount, row => row + 1, spacing, centerUnits, pivotInMiddle);
    }
}

// A V: the leader in front, then pairs going back left and right, neighbours `spacing` apart.
public class ConeFormation : IFormation
{
    private readonly float spacing;
    private readonly bool pivotInMiddle;
    public ConeFormation(float spacing, bool pivotInMiddle)
    {
        this.spacing = spacing;
        this.pivotInMiddle = pivotInMiddle;
    }

    public List<Vector3> GetPositions(int unitCount)
    {
        var places = new List<Vector3>();
        float step = spacing * Mathf.Sqrt(0.5f);
        for (int i = 0; i < unitCount; i++)
        {
            // 0 the leader; odd places go left, even ones right.
            int pair = (i + 1) / 2;
            float side = i == 0 ? 0f : (i % 2 == 1 ? -1f : 1f);
            places.Add(new Vector3(side * pair * step, 0f, -pair * step));
        }
        if (pivotInMiddle)
        {
            FormationRows.CentreInZ(places);
        }
        return places;
    }
}

// columnCount columns, rows going back in -z.
public class RectangleFormation : IFormation
{
    private readonly int columnCount;
    private readonly float spacing;
    private readonly bool centerUnits;
    private readonly bool pivotInMiddle;
    public RectangleFormation(int columnCount, float spacing, bool centerUnits, bool pivotInMiddle)
    {
        this.columnCount = columnCount;
        this.spacing = spacing;
        this.centerUnits = centerUnits;
        this.pivotInMiddle = pivotInMiddle;
    }

    public List<Vector3> GetPositions(int unitCount)
    {
        return FormationRows.Lay(unitCount, row => columnCount, spacing, centerUnits, pivotInMiddle);
    }
}

// The places for the units; place i is unit i's.
public class FormationPositions
{
    public List<Vector3> UnitPositions = new List<Vector3>();
}

public static class FormationPositioner
{
    // The formation turned (yaw only) to face from the units' centre toward the target, placed there.
    public static FormationPositions GetPositions(List<Vector3> currentPositions, IFormation formation, Vector3 targetPosition, float threshold)
    {
        var result = new FormationPositions();
        int count = currentPositions.Count;
        if (count == 0)
        {
            return result;
        }
        Vector3 centre = Vector3.zero;
        foreach (var p in currentPositions)
        {
            centre += p;
        }
        centre = centre / count;
        // Direction on the ground; a target closer than threshold gives no turn.
        Vector3 direction = new Vector3(targetPosition.x - centre.x, 0f, targetPosition.z - centre.z);
        Quaternion turn = direction.magnitude < threshold ? Quaternion.identity : Quaternion.LookRotation(direction);
        foreach (var offset in formation.GetPositions(count))
        {
            result.UnitPositions.Add(targetPosition + turn * offset);
        }
        return result;
    }
}

public static class FormationHelper
{
    // A random offset on the ground within range.
    public static Vector3 GetNoise(float range)
    {
        return new Vector3(UnityEngine.Random.Range(-range, range), 0f, UnityEngine.Random.Range(-range, range));
    }
}
