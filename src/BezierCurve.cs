/*
 * Stores a chain of cubic Bezier nodes, loads them from JSON and saves them back, and answers
 * position and orientation queries by a fraction of the total length. Segment i runs from
 * cells[i].pos through the control points cells[i].nextVector and cells[i+1].preVector to
 * cells[i+1].pos. On a closed curve the last cell's segment wraps back to cells[0]. Each cell
 * caches its segment's estimated Length and a polyline of samples with matching up-offset points.
 * Lengths must be refreshed before samples, because the sampling density and the up-frame blend
 * both read Length. Edits go through AddCell, DelCell, CycleSwitch or a cell's OnUpdate, which
 * redo either the whole curve or only the two segments touching one cell.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using Newtonsoft.Json.Linq;

public class BezierCurve : MonoBehaviour
{
    /// <summary>
    /// One node of the curve. preVector and nextVector are absolute control-point positions, not
    /// offsets: the curve formulas use them as they are, and AddCell builds them as pos plus a
    /// handle. upVector is also a point, and the up direction is upVector - pos.
    /// </summary>
    [Serializable]
    public class BezierCell
    {
        /// <summary>
        /// Invoking it recomputes lengths and samples. SetUp wires it to a full rebuild, while
        /// AddCell wires it to a rebuild of only the segments touching this cell.
        /// </summary>
        public Action OnUpdate;
        public Vector3 preVector;
        public Vector3 pos;
        public Vector3 nextVector;
        public Vector3 upVector;
        /// <summary>
        /// Read from the fifth JSON entry or derived in SetUp, and written back by Bake. The
        /// sampling and query methods in this class never read it.
        /// </summary>
        public Quaternion rotation;
        /// <summary>
        /// Samples of the segment from this cell to the next, starting at pos and ending with the
        /// next cell's pos.
        /// </summary>
        public List<Vector3> pointsToNext = new List<Vector3>();
        /// <summary>
        /// Parallel to pointsToNext: for each sample, a point 0.1 units along the local up
        /// direction, so normalVector[k] - pointsToNext[k] is the up vector at sample k.
        /// </summary>
        public List<Vector3> normalVector = new List<Vector3>();
        /// <summary>
        /// Estimated arc length of the segment that starts at this cell; it is zero when that
        /// segment is absent or degenerate.
        /// </summary>
        public float Length;
    }

    /// <summary>
    /// Curve nodes in order; list order defines segment order. Both GetBezier methods index the
    /// last cell, so they need at least one cell.
    /// </summary>
    public List<BezierCell> cells;

    public bool isCycle;
    /// <summary>
    /// Running total of segment lengths. UpdateLength rebuilds it from scratch, while
    /// UpdatePartialLength subtracts the two old lengths it replaces and adds the new ones.
    /// </summary>
    public float curveLength;

    public Action OnDelete;

    /// <summary>
    /// Expects is_cycle as a bool and nodes as an array of string arrays: pre, pos, next, up, and
    /// optionally a rotation. Without the fifth entry, the rotation faces along next - pos with up
    /// - pos as up. Lengths are computed before points because UpdatePoints reads each Length.
    /// </summary>
    public void SetUp(JObject json)
    {
        cells = new List<BezierCell>();
        isCycle = (bool)json["is_cycle"];

        foreach (var node in json["nodes"])
        {
            var cell = new BezierCell()
            {
                preVector = node[0].ToString().AsVec3(),
                pos = node[1].ToString().AsVec3(),
                nextVector = node[2].ToString().AsVec3(),
                upVector = node[3].ToString().AsVec3(),
                rotation = node.Count() > 4 ? node[4].ToString().AsQuat() : Quaternion.LookRotation(node[2].ToString().AsVec3() - node[1].ToString().AsVec3(), node[3].ToString().AsVec3() - node[1].ToString().AsVec3())
            };

            // Every cell loaded here triggers a full rebuild when updated, unlike cells added
            // through AddCell.
            cell.OnUpdate += () =>
           {
               UpdateLength();
               UpdatePoints();
           };

            cells.Add(cell);
        }

        UpdateLength();
        UpdatePoints();
    }

    /// <summary>
    /// Maps t in 0..1 to a position by distance along the curve. Example: an open curve with
    /// segment lengths 4 and 6 and t = 0.5 gives distance 5. That skips segment 0 (5 &gt;= 4) and
    /// lands 1 unit into segment 1, so localT = 1/6.
    /// </summary>
    public Vector3 GetBezierCurvePoint(float t)
    {
        var tmpCurveLength = 0f;
        foreach (var cell in cells)
            tmpCurveLength += cell.Length;

        // On an open curve the last cell starts no segment, so its Length is left out of the
        // total.
        if (!isCycle)
            tmpCurveLength -= cells[cells.Count - 1].Length;

        var i = 0;

        // Turns t into an absolute distance. The loop then finds the segment containing it and
        // leaves the remainder in tmpCurveLength.
        tmpCurveLength *= t;

        for (; i < cells.Count; i++)
        {
            if (tmpCurveLength < cells[i].Length)
            {
                break;
            }
            tmpCurveLength -= cells[i].Length;
        }

        // t=1 (or rounding past the end) runs off the list. A closed curve wraps back to the first
        // cell; an open curve ends on its last segment.
        if (i == cells.Count)
        {
            i = 0;
            if (!isCycle && cells.Count > 1)
            {
                // Pins the result to the end of the final real segment: the remainder equals its
                // Length, so localT becomes 1.
                i = cells.Count - 2;
                tmpCurveLength = cells[i].Length;
            }
        }

        // localT is a fraction of the segment's length used directly as the cubic parameter, so
        // equal steps in t are only roughly equal steps in distance.
        var localT = tmpCurveLength / cells[i].Length;

        // A zero-length segment returns the origin instead of evaluating the cubic.
        if (cells[i].Length > 0)
        {
            if (i < cells.Count - 1)
            {
                // Cubic Bernstein form: (1-u)^3 P0 + 3u(1-u)^2 P1 + 3u^2(1-u) P2 + u^3 P3, with u
                // = localT.
                return cells[i].pos * (1 - localT) * (1 - localT) * (1 - localT)
                    + 3 * cells[i].nextVector * localT * (1 - localT) * (1 - localT)
                    + 3 * cells[i + 1].preVector * localT * localT * (1 - localT)
                    + cells[i + 1].pos * localT * localT * localT;
            }
            // Only the last cell reaches this line, so its segment ends at cells[0]: this is the
            // closing segment of a cycle.
            return cells[i].pos * (1 - localT) * (1 - localT) * (1 - localT)
                    + 3 * cells[i].nextVector * localT * (1 - localT) * (1 - localT)
                    + 3 * cells[0].preVector * localT * localT * (1 - localT)
                    + cells[0].pos * localT * localT * localT;
        }
        else return Vector3.zero;
    }

    /// <summary>
    /// Finds the same segment and localT as GetBezierCurvePoint, then blends the sample frames
    /// around that spot. It reads pointsToNext and normalVector, so the cached samples must be
    /// current.
    /// </summary>
    public Quaternion GetBezierCurveRotation(float t)
    {
        var tmpCurveLength = 0f;
        foreach (var cell in cells)
            tmpCurveLength += cell.Length;

        if (!isCycle)
            tmpCurveLength -= cells[cells.Count - 1].Length;

        var i = 0;
        tmpCurveLength *= t;

        for (; i < cells.Count; i++)
        {
            if (tmpCurveLength < cells[i].Length)
            {
                break;
            }
            tmpCurveLength -= cells[i].Length;
        }

        if (i == cells.Count)
        {
            i = 0;
            if (!isCycle && cells.Count > 1)
            {
                i = cells.Count - 2;
                tmpCurveLength = cells[i].Length;
            }
        }

        // j is the cell where the segment ends, wrapping to 0 after the last cell.
        var j = i == cells.Count - 1 ? 0 : i + 1;

        var localT = tmpCurveLength / cells[i].Length;

        // Uses the same clamp as the sampling loops, so the step below matches the parameter
        // spacing of the stored samples.
        var length = cells[i].Length < 1f ? 1f : cells[i].Length;

        var index = -1;
        var curLen = 0f;

        // Counts sample steps until the parameter passes localT, leaving index at the last sample
        // at or before it. Example: length 5 gives a step of 0.02; localT 0.25 stops after 13
        // steps, so index is 12 (parameter 0.24).
        while (curLen <= localT)
        {
            index++;
            curLen += 0.1f * (1f / length);
        }

        // pos1 is the sample before the exact point pos2, and pos3 is the sample after it. pos3
        // comes from the next segment when this one runs out, or lies one unit along X as a last
        // resort so the distance ratio below has a nonzero divisor.
        var pos1 = cells[i].pointsToNext[index];
        var pos2 = cells[i].pos * (1 - localT) * (1 - localT) * (1 - localT)
                + 3 * cells[i].nextVector * localT * (1 - localT) * (1 - localT)
                + 3 * cells[j].preVector * localT * localT * (1 - localT)
                + cells[j].pos * localT * localT * localT;

        var pos3 = Vector3.zero;
        if (index + 1 < cells[i].pointsToNext.Count)
            pos3 = cells[i].pointsToNext[index + 1];
        else if (cells[j].pointsToNext.Count > 1)
            pos3 = cells[j].pointsToNext[1];
        else
            pos3 = pos1 + new Vector3(1f, 0f, 0f);

        // Frame pairs: forward is the chord between consecutive samples, and up is the stored
        // normal point minus its sample. forward1/up1 describe the span starting at index and
        // forward2/up2 the following span. Near the end of the list, the next cell's samples stand
        // in, or the single available frame is repeated.
        var pointIndex = index;
        var forward1 = Vector3.one;
        var forward2 = Vector3.one;
        var up1 = Vector3.one;
        var up2 = Vector3.one;

        if (pointIndex < cells[i].pointsToNext.Count - 2)
        {
            forward1 = cells[i].pointsToNext[pointIndex + 1] - cells[i].pointsToNext[pointIndex];
            forward2 = cells[i].pointsToNext[pointIndex + 2] - cells[i].pointsToNext[pointIndex + 1];
            up1 = cells[i].normalVector[pointIndex] - cells[i].pointsToNext[pointIndex];
            up2 = cells[i].normalVector[pointIndex + 1] - cells[i].pointsToNext[pointIndex + 1];
        }
        else if (pointIndex == cells[i].pointsToNext.Count - 2)
        {
            forward1 = cells[i].pointsToNext[pointIndex + 1] - cells[i].pointsToNext[pointIndex];
            up1 = cells[i].normalVector[pointIndex] - cells[i].pointsToNext[pointIndex];

            if (cells[j].pointsToNext.Count > 1)
            {
                forward2 = cells[j].pointsToNext[1] - cells[i].pointsToNext[pointIndex + 1];
                up2 = cells[i].normalVector[pointIndex + 1] - cells[i].pointsToNext[pointIndex + 1];
            }
            else
            {
                forward2 = forward1;
                up2 = up1;
            }
        }
        else if (pointIndex == cells[i].pointsToNext.Count - 1)
        {
            if (cells[j].pointsToNext.Count > 1)
            {
                forward1 = cells[j].pointsToNext[1] - cells[j].pointsToNext[0];
                forward2 = cells[j].pointsToNext[2] - cells[j].pointsToNext[1];
                up1 = cells[j].normalVector[0] - cells[j].pointsToNext[0];
                up2 = cells[j].normalVector[1] - cells[j].pointsToNext[1];
            }
            else
            {
                forward1 = cells[i].pointsToNext[pointIndex] - cells[i].pointsToNext[pointIndex - 1];
                forward2 = forward1;
                up1 = cells[i].normalVector[pointIndex - 1] - cells[i].pointsToNext[pointIndex - 1];
                up2 = up1;
            }
        }

        var q = Quaternion.LookRotation(forward1, up1);
        var q2 = Quaternion.LookRotation(forward2, up2);
        // The fraction of the way from pos1 to pos3 at which pos2 lies. It drives the slerp from
        // the current span's frame to the following one, and Unity's Slerp clamps it to 0..1.
        var angle = Vector3.Distance(pos2, pos1) / Vector3.Distance(pos3, pos1);
        return Quaternion.Slerp(q, q2, angle);
    }

    /// <summary>
    /// Builds a node at pos whose handles point along local -X and +X of the Euler rotation, each
    /// scale.x from pos, with the up point 0.1 along local Y. Example: zero rotation, scale.x 2 and
    /// pos (5,0,0) give pre (3,0,0), next (7,0,0) and up (5,0.1,0). An index of -1 appends; any
    /// other index inserts before the current occupant.
    /// </summary>
    public BezierCell AddCell(Vector3 pos, Vector3 rotation, Vector3 scale, int index = -1)
    {
        var cell = new BezierCell();
        var m = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(rotation), Vector3.one);
        var preVecter = m.MultiplyPoint(new Vector3(-1, 0, 0));
        var nextVecter = m.MultiplyPoint(new Vector3(1, 0, 0));
        var upVector = m.MultiplyPoint(new Vector3(0f, 0.1f, 0f));

        cell.preVector = preVecter.normalized * scale.x + pos;
        cell.nextVector = nextVecter.normalized * scale.x + pos;
        cell.upVector = upVector + pos;
        cell.pos = pos;

        // IndexOf runs at call time, so the closure finds the cell's current slot even after other
        // inserts or deletions shift it.
        cell.OnUpdate += () =>
        {
            UpdatePartialLength(cells.IndexOf(cell));
            UpdatePartialPoints(cells.IndexOf(cell));
        };

        if (index == -1)
        {
            cells.Add(cell);
        }
        else
        {
            cells.Insert(index, cell);
        }

        // Length comes first because UpdatePartialPoints takes its sampling step and up-frame
        // blend from Length.
        UpdatePartialLength(cells.IndexOf(cell));
        UpdatePartialPoints(cells.IndexOf(cell));

        return cell;
    }

    /// <summary>
    /// Removing a cell joins its neighbours into a new segment, so everything is rebuilt instead of
    /// patched.
    /// </summary>
    public void DelCell(BezierCell bezierCell)
    {
        cells.Remove(bezierCell);
        UpdateLength();
        UpdatePoints();
    }

    /// <summary>
    /// Opening or closing the curve only changes the segment from the last cell to cells[0].
    /// Updating around index 0 recomputes that segment as idxBack, dropping it to zero when open.
    /// Updating around the last index refreshes its own samples and the segment entering it.
    /// </summary>
    public void CycleSwitch(bool _isCycle)
    {
        isCycle = _isCycle;
        UpdatePartialLength(0);
        UpdatePartialPoints(0);
        UpdatePartialLength(cells.Count - 1);
        UpdatePartialPoints(cells.Count - 1);
    }

    /// <summary>
    /// Recomputes every segment length by walking each cubic in small parameter steps and summing
    /// the chord lengths between successive points.
    /// </summary>
    public void UpdateLength()
    {
        curveLength = 0f;
        cells[0].Length = 0f;

        for (int i = 0; i < cells.Count - 1; i++)
        {
            var startPos = cells[i].pos;
            var cellLength = 0f;

            // A rough arc-length estimate used only to pick the step size: the average of the
            // control-polygon length and the straight chord. Example: collinear points at x = 0,
            // 1, 2 and 3 give polygon 3 and chord 3, so 3, and a step of 0.1/3, about one sample
            // every 0.1 units.
            var curveDistance = Vector3.Distance(cells[i].pos, cells[i].nextVector)
                + Vector3.Distance(cells[i].nextVector, cells[i + 1].preVector)
                + Vector3.Distance(cells[i + 1].preVector, cells[i + 1].pos);
            curveDistance = (curveDistance + Vector3.Distance(cells[i].pos, cells[i + 1].pos)) / 2;

            var j = 0f;

            while (j <= 1)
            {
                Vector3 pos = cells[i].pos * (1 - j) * (1 - j) * (1 - j)
                    + 3 * cells[i].nextVector * j * (1 - j) * (1 - j)
                    + 3 * cells[i + 1].preVector * j * j * (1 - j)
                    + cells[i + 1].pos * j * j * j;

                // The first pass has j = 0 and adds nothing, since pos equals startPos.
                cellLength += Vector3.Distance(pos, startPos);
                startPos = pos;

                // If all four points coincide, curveDistance is 0, the step is infinite and the
                // loop stops after one pass, leaving a length of 0.
                j += 0.1f / curveDistance;
            }
            // The step rarely lands exactly on 1, so the final piece up to the end node is added
            // here.
            cellLength += Vector3.Distance(cells[i + 1].pos, startPos);

            cells[i].Length = cellLength;

            cells[i].Length = cellLength;
            curveLength += cellLength;
        }

        // The closing segment from the last cell back to cells[0], which exists only on a cycle of
        // two or more cells.
        if (cells.Count >= 2 && isCycle)
        {
            var startPos = cells[cells.Count - 1].pos;
            var cellLength = 0.0f;

            var curveDistance = Vector3.Distance(cells[cells.Count - 1].pos, cells[cells.Count - 1].nextVector)
                + Vector3.Distance(cells[cells.Count - 1].nextVector, cells[0].preVector)
                + Vector3.Distance(cells[0].preVector, cells[0].pos);
                curveDistance = (curveDistance + Vector3.Distance(cells[cells.Count - 1].pos, cells[0].pos)) / 2;

            var j = 0f;

            while (j <= 1)
            {
                Vector3 pos = cells[cells.Count - 1].pos * (1 - j) * (1 - j) * (1 - j)
                    + 3 * cells[cells.Count - 1].nextVector * j * (1 - j) * (1 - j)
                    + 3 * cells[0].preVector * j * j * (1 - j)
                    + cells[0].pos * j * j * j;

                cellLength += Vector3.Distance(pos, startPos);
                startPos = pos;

                j += 0.1f / curveDistance;
            }
            cellLength += Vector3.Distance(cells[0].pos, startPos);

            cells[cells.Count - 1].Length = cellLength;

            cells[cells.Count - 1].Length = cellLength;
            curveLength += cellLength;
        }
    }

    /// <summary>
    /// Recomputes the two segments that touch cell idx: the one starting at idx and the one ending
    /// there, which starts at idxBack. Both old lengths are taken out of curveLength and zeroed
    /// first, so a segment that no longer exists stays at zero. Example: with four cells, idx 0
    /// gives idxBack 3 and idxNext 1, and on an open curve segment 3 ends at zero.
    /// </summary>
    public void UpdatePartialLength(int idx)
    {
        var idxBack = idx - 1 < 0 ? cells.Count - 1 : idx - 1;
        var idxNext = idx == cells.Count - 1 ? 0 : idx + 1;

        curveLength -= cells[idx].Length;
        curveLength -= cells[idxBack].Length;
        cells[idx].Length = 0f;
        cells[idxBack].Length = 0f;

        // A segment exists if it starts before the last cell, or starts at the last cell on a
        // cycle. Unlike UpdateLength, these loops do not add the final piece up to the end node.
        if (idx >= 0 && idx < cells.Count - 1)
        {
            var cellLength = 0f;
            var startPos = cells[idx].pos;

            var curveDistance = Vector3.Distance(cells[idx].pos, cells[idx].nextVector)
                + Vector3.Distance(cells[idx].nextVector, cells[idxNext].preVector)
                + Vector3.Distance(cells[idxNext].preVector, cells[idxNext].pos);
                curveDistance = (curveDistance + Vector3.Distance(cells[idx].pos, cells[idxNext].pos)) / 2;

            var i = 0f;

            while (i <= 1)
            {
                Vector3 pos = cells[idx].pos * (1 - i) * (1 - i) * (1 - i)
                    + 3 * cells[idx].nextVector * i * (1 - i) * (1 - i)
                    + 3 * cells[idxNext].preVector * i * i * (1 - i)
                    + cells[idxNext].pos * i * i * i;

                cellLength += Vector3.Distance(pos, startPos);
                startPos = pos;

                i += 0.1f / curveDistance;
            }

            cells[idx].Length = cellLength;

            curveLength += cellLength;
        }
        else if (idx == cells.Count - 1 && isCycle)
        {
            var cellLength = 0f;
            var startPos = cells[idx].pos;

            var curveDistance = Vector3.Distance(cells[idx].pos, cells[idx].nextVector)
                + Vector3.Distance(cells[idx].nextVector, cells[idxNext].preVector)
                + Vector3.Distance(cells[idxNext].preVector, cells[idxNext].pos);
                curveDistance = (curveDistance + Vector3.Distance(cells[idx].pos, cells[idxNext].pos)) / 2;

            var i = 0f;

            while (i <= 1)
            {
                Vector3 pos = cells[idx].pos * (1 - i) * (1 - i) * (1 - i)
                    + 3 * cells[idx].nextVector * i * (1 - i) * (1 - i)
                    + 3 * cells[idxNext].preVector * i * i * (1 - i)
                    + cells[idxNext].pos * i * i * i;

                cellLength += Vector3.Distance(pos, startPos);
                startPos = pos;

                i += 0.1f / curveDistance;
            }

            cells[idx].Length = cellLength;

            curveLength += cellLength;
        }

        // The same existence rule, applied to the segment entering idx.
        if (idxBack >= 0 && idxBack < cells.Count - 1)
        {
            var cellLength = 0f;
            var startPos = cells[idxBack].pos;

            var curveDistance = Vector3.Distance(cells[idxBack].pos, cells[idxBack].nextVector)
                + Vector3.Distance(cells[idxBack].nextVector, cells[idx].preVector)
                + Vector3.Distance(cells[idx].preVector, cells[idx].pos);
            curveDistance = (curveDistance + Vector3.Distance(cells[idxBack].pos, cells[idx].pos)) / 2;

            var i = 0f;

            while (i <= 1)
            {
                Vector3 pos = cells[idxBack].pos * (1 - i) * (1 - i) * (1 - i)
                    + 3 * cells[idxBack].nextVector * i * (1 - i) * (1 - i)
                    + 3 * cells[idx].preVector * i * i * (1 - i)
                    + cells[idx].pos * i * i * i;

                cellLength += Vector3.Distance(pos, startPos);
                startPos = pos;

                i += 0.1f / curveDistance;
            }

            cells[idxBack].Length = cellLength;
            curveLength += cellLength;
        }
        else if (idxBack == cells.Count - 1 && isCycle)
        {
            var cellLength = 0f;
            var startPos = cells[idxBack].pos;

            var curveDistance = Vector3.Distance(cells[idxBack].pos, cells[idxBack].nextVector)
                + Vector3.Distance(cells[idxBack].nextVector, cells[idx].preVector)
                + Vector3.Distance(cells[idx].preVector, cells[idx].pos);
            curveDistance = (curveDistance + Vector3.Distance(cells[idxBack].pos, cells[idx].pos)) / 2;

            var i = 0f;

            while (i <= 1)
            {
                Vector3 pos = cells[idxBack].pos * (1 - i) * (1 - i) * (1 - i)
                    + 3 * cells[idxBack].nextVector * i * (1 - i) * (1 - i)
                    + 3 * cells[idx].preVector * i * i * (1 - i)
                    + cells[idx].pos * i * i * i;

                cellLength += Vector3.Distance(pos, startPos);
                startPos = pos;

                i += 0.1f / curveDistance;
            }

            cells[idxBack].Length = cellLength;
            curveLength += cellLength;
        }
    }

    /// <summary>
    /// Rebuilds the samples and up points of the same two segments that UpdatePartialLength
    /// touches. Run it after that method, since the sampling step and the frame blend read the new
    /// Length values.
    /// </summary>
    public void UpdatePartialPoints(int idx)
    {
        var idxBack = idx - 1 < 0 ? cells.Count - 1 : idx - 1;
        var idxNext = idx == cells.Count - 1 ? 0 : idx + 1;

        // The start frame faces along the outgoing handle and the end frame along the incoming
        // direction pos - preVector. Both take their up from upVector - pos.
        var q1 = Quaternion.LookRotation(cells[idx].nextVector - cells[idx].pos, cells[idx].upVector - cells[idx].pos);
        var q2 = Quaternion.LookRotation(cells[idxNext].pos - cells[idxNext].preVector, cells[idxNext].upVector - cells[idxNext].pos);

        var m = Matrix4x4.TRS(Vector3.zero, q1, Vector3.one);
        var normalVector = Vector3.zero;

        var length = 0.0f;

        cells[idx].pointsToNext.Clear();
        cells[idx].normalVector.Clear();

        // The parameter step is 0.1/Length for segments of length 1 or more, roughly one sample
        // per 0.1 units; shorter segments are clamped to about 10 steps. Example: Length 4 gives a
        // step of 0.025 and about 40 samples.
        var calcLength = cells[idx].Length < 1 ? 1 : cells[idx].Length;

        if (cells[idx].Length > 0)
        {
            for (float i = 0; i <= 1; i += 0.1f * (1 / calcLength))
            {
                cells[idx].pointsToNext.Add(cells[idx].pos * (1 - i) * (1 - i) * (1 - i)
                    + 3 * cells[idx].nextVector * i * (1 - i) * (1 - i)
                    + 3 * cells[idxNext].preVector * i * i * (1 - i)
                    + cells[idxNext].pos * i * i * i);

                if (cells[idx].pointsToNext.Count > 1)
                    length += (cells[idx].pointsToNext[cells[idx].pointsToNext.Count - 1] - cells[idx].pointsToNext[cells[idx].pointsToNext.Count - 2]).magnitude;

                // The up frame is slerped from start to end by the polyline length walked so far
                // divided by Length.
                m = Matrix4x4.TRS(Vector3.zero, Quaternion.Slerp(q1, q2, length / cells[idx].Length), Vector3.one);
                normalVector = m.MultiplyPoint(new Vector3(0f, 0.1f, 0f));
                cells[idx].normalVector.Add(normalVector + cells[idx].pointsToNext[cells[idx].pointsToNext.Count - 1]);

                // LookRotation with the backward chord as forward re-derives the up axis
                // perpendicular to the curve, keeping the slerped up only as a hint. The up point
                // is then rebuilt 0.1 units along that perpendicular.
                if (i > 0)
                {
                    var tr = Quaternion.LookRotation(cells[idx].pointsToNext[cells[idx].pointsToNext.Count - 2] - cells[idx].pointsToNext[cells[idx].pointsToNext.Count - 1],
                        cells[idx].normalVector[cells[idx].normalVector.Count - 1] - cells[idx].pointsToNext[cells[idx].pointsToNext.Count - 1]);
                    m = Matrix4x4.TRS(Vector3.zero, tr, Vector3.one);
                    normalVector = m.MultiplyPoint(new Vector3(0f, 0.1f, 0f));
                    cells[idx].normalVector[cells[idx].normalVector.Count - 1] = normalVector + cells[idx].pointsToNext[cells[idx].pointsToNext.Count - 1];
                }
            }
        }

        // Closes the polyline at the segment's end node with the end frame. On an open curve the
        // last cell gets its own pos instead, so its list is never empty.
        if (idx != cells.Count - 1)
        {
            cells[idx].pointsToNext.Add(cells[idxNext].pos);

            m = Matrix4x4.TRS(Vector3.zero, q2, Vector3.one);
            normalVector = m.MultiplyPoint(new Vector3(0f, 0.1f, 0f));
            cells[idx].normalVector.Add(normalVector + cells[idxNext].pos);
        }
        else if (!isCycle)
        {
            cells[idx].pointsToNext.Add(cells[idx].pos);

            m = Matrix4x4.TRS(Vector3.zero, q1, Vector3.one);
            normalVector = m.MultiplyPoint(new Vector3(0f, 0.1f, 0f));
            cells[idx].normalVector.Add(normalVector + cells[idx].pos);
        }
        else
        {
            cells[idx].pointsToNext.Add(cells[0].pos);

            m = Matrix4x4.TRS(Vector3.zero, q2, Vector3.one);
            normalVector = m.MultiplyPoint(new Vector3(0f, 0.1f, 0f));
            cells[idx].normalVector.Add(normalVector + cells[0].pos);
        }

        // Applies the same sampling to the segment entering idx, which runs from idxBack to idx.
        q1 = Quaternion.LookRotation(cells[idxBack].nextVector - cells[idxBack].pos, cells[idxBack].upVector - cells[idxBack].pos);
        q2 = Quaternion.LookRotation(cells[idx].pos - cells[idx].preVector, cells[idx].upVector - cells[idx].pos);
        length = 0f;

        cells[idxBack].pointsToNext.Clear();
        cells[idxBack].normalVector.Clear();

        calcLength = cells[idxBack].Length < 1 ? 1 : cells[idxBack].Length;

        if (cells[idxBack].Length > 0)
        {
            for (float i = 0; i <= 1; i += 0.1f * (1 / calcLength))
            {
                cells[idxBack].pointsToNext.Add(cells[idxBack].pos * (1 - i) * (1 - i) * (1 - i)
                    + 3 * cells[idxBack].nextVector * i * (1 - i) * (1 - i)
                    + 3 * cells[idx].preVector * i * i * (1 - i)
                    + cells[idx].pos * i * i * i);

                if (cells[idxBack].pointsToNext.Count > 1)
                    length += (cells[idxBack].pointsToNext[cells[idxBack].pointsToNext.Count - 1] - cells[idxBack].pointsToNext[cells[idxBack].pointsToNext.Count - 2]).magnitude;

                m = Matrix4x4.TRS(Vector3.zero, Quaternion.Slerp(q1, q2, length / cells[idxBack].Length), Vector3.one);
                normalVector = m.MultiplyPoint(new Vector3(0f, 0.1f, 0f));
                cells[idxBack].normalVector.Add(normalVector + cells[idxBack].pointsToNext[cells[idxBack].pointsToNext.Count - 1]);

                if (i > 0)
                {
                    var tr = Quaternion.LookRotation(cells[idxBack].pointsToNext[cells[idxBack].pointsToNext.Count - 2] - cells[idxBack].pointsToNext[cells[idxBack].pointsToNext.Count - 1],
                        cells[idxBack].normalVector[cells[idxBack].normalVector.Count - 1] - cells[idxBack].pointsToNext[cells[idxBack].pointsToNext.Count - 1]);
                    m = Matrix4x4.TRS(Vector3.zero, tr, Vector3.one);
                    normalVector = m.MultiplyPoint(new Vector3(0f, 0.1f, 0f));
                    cells[idxBack].normalVector[cells[idxBack].normalVector.Count - 1] = normalVector + cells[idxBack].pointsToNext[cells[idxBack].pointsToNext.Count - 1];
                }
            }
        }

        // This list always ends at cells[idx].pos, even when idxBack is the last cell of an open
        // curve. In that case its Length is zero, so this is its only sample.
        cells[idxBack].pointsToNext.Add(cells[idx].pos);

        m = Matrix4x4.TRS(Vector3.zero, q2, Vector3.one);
        normalVector = m.MultiplyPoint(new Vector3(0f, 0.1f, 0f));
        cells[idxBack].normalVector.Add(normalVector + cells[idx].pos);
    }

    /// <summary>
    /// Full rebuild of every segment's samples using the same steps as UpdatePartialPoints; call it
    /// after UpdateLength.
    /// </summary>
    public void UpdatePoints()
    {
        // Cleared up front so that a lone cell, which the loop skips, ends with no samples.
        cells[0].pointsToNext.Clear();
        cells[0].normalVector.Clear();

        for (int i = 0; i < cells.Count - 1; i++)
        {
            var q1 = Quaternion.LookRotation(cells[i].nextVector - cells[i].pos, cells[i].upVector - cells[i].pos);
            var q2 = Quaternion.LookRotation(cells[i + 1].pos - cells[i + 1].preVector, cells[i + 1].upVector - cells[i + 1].pos);

            var m = Matrix4x4.TRS(Vector3.zero, q1, Vector3.one);
            var normalVector = Vector3.zero;

            var length = 0.0f;

            cells[i].pointsToNext.Clear();
            cells[i].normalVector.Clear();

            var calcLength = cells[i].Length < 1 ? 1 : cells[i].Length;

            if (cells[i].Length > 0)
            {
                for (float j = 0; j <= 1; j += 0.1f * (1 / calcLength))
                {
                    cells[i].pointsToNext.Add(cells[i].pos * (1 - j) * (1 - j) * (1 - j)
                        + 3 * cells[i].nextVector * j * (1 - j) * (1 - j)
                        + 3 * cells[i + 1].preVector * j * j * (1 - j)
                        + cells[i + 1].pos * j * j * j);

                    if (cells[i].pointsToNext.Count > 1)
                        length += (cells[i].pointsToNext[cells[i].pointsToNext.Count - 1] - cells[i].pointsToNext[cells[i].pointsToNext.Count - 2]).magnitude;

                    m = Matrix4x4.TRS(Vector3.zero, Quaternion.Slerp(q1, q2, length / cells[i].Length), Vector3.one);
                    normalVector = m.MultiplyPoint(new Vector3(0f, 0.1f, 0f));
                    cells[i].normalVector.Add(normalVector + cells[i].pointsToNext[cells[i].pointsToNext.Count - 1]);

                    if (j > 0)
                    {
                        var tr = Quaternion.LookRotation(cells[i].pointsToNext[cells[i].pointsToNext.Count - 2] - cells[i].pointsToNext[cells[i].pointsToNext.Count - 1],
                            cells[i].normalVector[cells[i].normalVector.Count - 1] - cells[i].pointsToNext[cells[i].pointsToNext.Count - 1]);
                        m = Matrix4x4.TRS(Vector3.zero, tr, Vector3.one);
                        normalVector = m.MultiplyPoint(new Vector3(0f, 0.1f, 0f));
                        cells[i].normalVector[cells[i].normalVector.Count - 1] = normalVector + cells[i].pointsToNext[cells[i].pointsToNext.Count - 1];
                    }
                }
            }

            cells[i].pointsToNext.Add(cells[i + 1].pos);

            m = Matrix4x4.TRS(Vector3.zero, q2, Vector3.one);
            normalVector = m.MultiplyPoint(new Vector3(0f, 0.1f, 0f));
            cells[i].normalVector.Add(normalVector + cells[i + 1].pos);
        }

        // The closing segment skips the perpendicular correction, so its up points stay exactly as
        // slerped.
        if (cells.Count >= 2 && isCycle)
        {
            var q1 = Quaternion.LookRotation(cells[cells.Count - 1].nextVector - cells[cells.Count - 1].pos, cells[cells.Count - 1].upVector - cells[cells.Count - 1].pos);
            var q2 = Quaternion.LookRotation(cells[0].pos - cells[0].preVector, cells[0].upVector - cells[0].pos);

            var m = Matrix4x4.TRS(Vector3.zero, q1, Vector3.one);
            var normalVector = Vector3.zero;

            var length = 0.0f;

            cells[cells.Count - 1].pointsToNext.Clear();
            cells[cells.Count - 1].normalVector.Clear();

            var calcLength = cells[cells.Count - 1].Length < 1 ? 1 : cells[cells.Count - 1].Length;

            if (cells[cells.Count - 1].Length > 0)
            {
                for (float i = 0; i <= 1; i += 0.1f * (1 / calcLength))
                {
                    cells[cells.Count - 1].pointsToNext.Add(cells[cells.Count - 1].pos * (1 - i) * (1 - i) * (1 - i)
                        + 3 * cells[cells.Count - 1].nextVector * i * (1 - i) * (1 - i)
                        + 3 * cells[0].preVector * i * i * (1 - i)
                        + cells[0].pos * i * i * i);

                    if (cells[cells.Count - 1].pointsToNext.Count > 1)
                        length += (cells[cells.Count - 1].pointsToNext[cells[cells.Count - 1].pointsToNext.Count - 1] - cells[cells.Count - 1].pointsToNext[cells[cells.Count - 1].pointsToNext.Count - 2]).magnitude;

                    m = Matrix4x4.TRS(Vector3.zero, Quaternion.Slerp(q1, q2, length / cells[cells.Count - 1].Length), Vector3.one);
                    normalVector = m.MultiplyPoint(new Vector3(0f, 0.1f, 0f));
                    cells[cells.Count - 1].normalVector.Add(normalVector + cells[cells.Count - 1].pointsToNext[cells[cells.Count - 1].pointsToNext.Count - 1]);

                }
            }

            cells[cells.Count - 1].pointsToNext.Add(cells[0].pos);

            m = Matrix4x4.TRS(Vector3.zero, q2, Vector3.one);
            normalVector = m.MultiplyPoint(new Vector3(0f, 0.1f, 0f));
            cells[cells.Count - 1].normalVector.Add(normalVector + cells[0].pos);
        }
    }

    /// <summary>
    /// Writes the same shape that SetUp reads, always including the fifth rotation entry, so a
    /// reload keeps the rotation instead of deriving it.
    /// </summary>
    public JObject Bake()
    {
        return new JObject
        {
            { "is_cycle", isCycle },
            { "nodes", new JArray(cells.Select(elem => new JArray(elem.preVector.AsString(),
                                                                                    elem.pos.AsString(),
                                                                                    elem.nextVector.AsString(),
                                                                                    elem.upVector.AsString(),
                                                                                    elem.rotation.AsString()))) }
        };
    }
}
