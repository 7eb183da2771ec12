/*
 * Builds a 3D polyline from positions fed in one at a time, lifting each point slightly and
 * spacing stored points roughly 0.2 to 0.5 units apart, then draws it with Vectrosity and answers
 * position and heading queries along it. linePoints is handed to the VectorLine at construction
 * and Append only adds to that list, so UpdateLine must be called afterwards to redraw.
 * DestroyLine releases the line, after which the other methods have no line to use.
 */
using UnityEngine;
using Vectrosity;
using System.Collections.Generic;

public class PathLine
{
    public static Color32 ColorDefault = new Color(1.0f, 0.5f, 0.5f, 0.8f);

    public VectorLine line;
    public List<Vector3> linePoints = new List<Vector3>();

    public PathLine()
    {
        const float LINE_WIDTH = 20f;
        // Width scales with screen density, e.g. at 160 dpi the line is 20 * 160 * 0.01 = 32 wide.
        var lineWidth = LINE_WIDTH * Screen.dpi * 0.01f;

        line = new VectorLine(
            "PathLine",
            linePoints,
            lineWidth,
            LineType.Continuous,
            Joins.None);

        line.SetColor(ColorDefault);
    }

    public void HideLine()
    {
        line.active = false;
    }

    public void DestroyLine()
    {
        VectorLine.Destroy(ref line);
    }

    void Add(Vector3 pos)
    {
        linePoints.Add(pos);
    }

    public void UpdateLine()
    {
        line.Draw3D();
    }

    public void Append(Vector3 pos)
    {
        const float LINE_HEIGHT = 0.3f;
        const float MIN_CHECK_LEN = 0.2f;
        const float MAX_CHECK_LEN = 0.5f;

        // Every stored point sits 0.3 above the given height.
        pos.y += LINE_HEIGHT;

        if (linePoints.Count == 0)
        {
            Add(pos);
            return;
        }

        var last = linePoints[linePoints.Count - 1];
        var len = (last - pos).magnitude;
        // Input closer than 0.2 to the last stored point is dropped, so barely moving input adds
        // nothing.
        if (len < MIN_CHECK_LEN)
        {
            return;
        }

        if (len < MAX_CHECK_LEN)
        {            
            Add(pos);
        }
        else
        {
            // Long gaps get points every 0.5 units from the last point: a gap of 1.3 gives
            // division 2 and points at 0.5 and 1.0, while the remaining 0.3 is covered by later
            // calls measuring from the new last point.
            var division = (int)(len / MAX_CHECK_LEN);

            for (var i = 0; i < division; ++i)
            {
                var dividePoint = Vector3.Lerp(last, pos, MAX_CHECK_LEN / len * (i + 1));
                Add(dividePoint);
            }
        }
    }

    public Vector3 GetPoint(float distance)
    {
        // Past the end of the line, returns a point 3 units beyond the last point along the last
        // segment's direction; this needs at least two stored points.
        if (distance > line.GetLength())
        {
            var last = linePoints[linePoints.Count - 1];
            var prev = linePoints[linePoints.Count - 2];
            var dv = last - prev;
            return last + dv.normalized * 3.0f;
        }

        return line.GetPoint3D(distance);
    }


    public Vector3 GetLastDirection()
    {
        // Heading is taken from a point 1 unit back from the end, clamped to the start, to the end
        // point.
        var a = line.GetPoint3D(line.GetLength());
        var b = line.GetPoint3D(Mathf.Max(0f, line.GetLength() - 1f));

        return (a - b).normalized;
    }
}
