/*
 * Slices a transformed triangle-strip mesh with the plane A·x + B·y + C·z + D = 0 and returns the
 * closed outlines of the cut in a CapInData. BuildCapPolygonsForCurrentMesh first decodes every
 * strip into triangles and keeps, for each triangle that reaches the plane, a short segment of two
 * points on it along with the triangle's corners and normal. It then repeatedly takes the first
 * unused segment and lets a SurfaceWalk chain further segments end to end. The walk widens its gap
 * tolerance when no end is near, and stops when it returns to its first point or runs out. The
 * processed and candidate flags on the shared segment list carry state between walks, so each
 * segment joins at most one outline. Outlines that are open, have fewer than three points, or
 * touch an outline already accepted are discarded.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Selmevex.Core.Framework;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Component.Render.Implementation.Toolkits;

/// <summary>
/// Plane coefficients, transform and segment list are instance state reset by each
/// BuildCapPolygonsForCurrentMesh call, so calls on one instance must not overlap.
/// </summary>
public class CapPartVersion1 : ICapPart
{
    /// <summary>
    /// Stores one plane-crossing segment in p, together with the corners c0, c1 and c2 of the mesh
    /// triangle it came from and that triangle's unit normal.
    /// </summary>
    [Obfuscation(Exclude = true)]
    private class Triangle
    {
        /// <summary>
        /// Always two entries: the segment's two ends on the plane.
        /// </summary>
        public readonly Vector3d[] p;

        /// <summary>
        /// Index into p of the end nearest the walk's current point, set while SurfaceWalk gathers
        /// candidates; nextIndex is the other end, which becomes the next outline point.
        /// </summary>
        public int curIndex;

        public int nextIndex;

        public double curLength;

        public double nextLength;

        /// <summary>
        /// Marks a segment already gathered in the current pass so the nearest-first search skips
        /// it; it is cleared on unprocessed segments at the start of each pass.
        /// </summary>
        public bool candidate;

        public Coords3f c0;

        public Coords3f c1;

        public Coords3f c2;

        public Vector3d normal;

        /// <summary>
        /// Set when a segment starts a walk, is consumed by one, or is rejected by one; processed
        /// segments are never considered again.
        /// </summary>
        public bool processed;

        public Triangle(Vector3d p0, Vector3d p1, Coords3f c0, Coords3f c1, Coords3f c2)
        {
            p = new Vector3d[2];
            p[0] = p0;
            p[1] = p1;
            this.c0 = c0;
            this.c1 = c1;
            this.c2 = c2;
            CalcNormal();
        }

        /// <summary>
        /// Normalizes both edges from c0 before crossing them, then normalizes the product; the
        /// sign follows the corner order, which AddFaceTriangles alternates to keep strip winding
        /// consistent.
        /// </summary>
        private void CalcNormal()
        {
            Vector3d side1 = new Vector3d();
            Vector3d side2 = new Vector3d();
            side1.X = c1.x - c0.x;
            side1.Y = c1.y - c0.y;
            side1.Z = c1.z - c0.z;
            side1.NormalizeInPlace();
            side2.X = c2.x - c0.x;
            side2.Y = c2.y - c0.y;
            side2.Z = c2.z - c0.z;
            side2.NormalizeInPlace();
            normal = side1.Cross(side2);
            normal.NormalizeInPlace();
        }
    }

    /// <summary>
    /// Builds one outline from a starting segment: the first two calls of GetNextPolygonCoord
    /// return that segment's ends, and later calls pick a connected segment.
    /// </summary>
    [Obfuscation(Exclude = true)]
    private class SurfaceWalk
    {
        private readonly CapPartVersion1 capTool;

        private readonly Triangle curTriangle;

        /// <summary>
        /// 0 before the first point, 1 after it, then 2 for the rest of the walk.
        /// </summary>
        private int polygonCoordNum;

        /// <summary>
        /// First outline point; a later point within 1E-06 of it on every axis closes the outline.
        /// </summary>
        private Vector3d startCoord;

        private Vector3d lastCoord;

        /// <summary>
        /// The point before lastCoord; together they give the direction the walk arrived from.
        /// </summary>
        private Vector3d lastLastCoord;

        /// <summary>
        /// Set only by CoordsAreSame on a match with startCoord; the builder drops outlines that
        /// end without it.
        /// </summary>
        public bool polygonClosed;

        /// <summary>
        /// Normal of the triangle behind the last accepted segment, compared with the next
        /// segment's normal.
        /// </summary>
        public Vector3d lastNormal;

        public SurfaceWalk(Triangle triangle, CapPartVersion1 capTool)
        {
            triangle.processed = true;
            this.capTool = capTool;
            curTriangle = triangle;
        }

        /// <summary>
        /// Uses a per-axis 1E-06 box rather than Euclidean distance, and sets polygonClosed on a
        /// match as a side effect.
        /// </summary>
        private bool CoordsAreSame(Vector3d c0, Vector3d c1)
        {
            if (Math.Abs(c1.X - c0.X) < 1E-06 && Math.Abs(c1.Y - c0.Y) < 1E-06 && Math.Abs(c1.Z - c0.Z) < 1E-06)
            {
                polygonClosed = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false when the point closes the outline, which ends the walk without emitting
        /// the start point a second time.
        /// </summary>
        private bool AddPolygonCoord(Vector3d coord)
        {
            if (CoordsAreSame(coord, startCoord))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the far end of the accepted segment, or null when nothing lies within gapTol of
        /// lastCoord. Each rejected segment is marked processed before the search repeats, so every
        /// pass either succeeds, returns null, or consumes a segment, which bounds the loop.
        /// </summary>
        private Vector3d GetNextCoord(double gapTol)
        {
            Triangle chosen = null;
            Vector3d nextCoord = null;
            // Unit vector from the current end back to the previous point; a segment that
            // continues straight on forms the largest angle with it.
            double backX = lastLastCoord.X - lastCoord.X;
            double backY = lastLastCoord.Y - lastCoord.Y;
            double backZ = lastLastCoord.Z - lastCoord.Z;
            Vector3d backDirection = new Vector3d(backX, backY, backZ);
            backDirection.NormalizeInPlace();
            while (true)
            {
                Triangle best;
                List<Triangle> gathered = new List<Triangle>();
                foreach (Triangle tri in capTool.triangles)
                {
                    if (!tri.processed)
                    {
                        tri.candidate = false;
                    }
                }
                // Gathers every free segment with an end within gapTol of lastCoord, nearest
                // first: each round picks the closest remaining one, records its near end and
                // flags it as a candidate.
                bool found = true;
                while (found)
                {
                    double nearestLength = double.MaxValue;
                    found = false;
                    best = null;
                    foreach (Triangle segment in capTool.triangles)
                    {
                        if (segment.processed || segment.candidate)
                        {
                            continue;
                        }
                        Vector3d v0 = segment.p[0];
                        Vector3d v1 = segment.p[1];
                        double length0 = GetLength(v0, lastCoord);
                        double length1 = GetLength(v1, lastCoord);
                        // Skips the segment unless at least one end is both inside gapTol and
                        // closer than the best found so far in this round.
                        if ((!(length0 < gapTol) || !(length0 < nearestLength)) && (!(length1 < gapTol) || !(length1 < nearestLength)))
                        {
                            continue;
                        }
                        // Orients the segment so curIndex is its nearer end; a segment whose two
                        // ends are exactly equally distant matches neither branch and is never
                        // gathered in this pass.
                        if (length0 < length1)
                        {
                            nearestLength = length0;
                            segment.curIndex = 0;
                            segment.nextIndex = 1;
                            segment.curLength = length0;
                            segment.nextLength = length1;
                            best = segment;
                        }
                        else if (length1 < length0)
                        {
                            nearestLength = length1;
                            segment.curIndex = 1;
                            segment.nextIndex = 0;
                            segment.curLength = length1;
                            segment.nextLength = length0;
                            best = segment;
                        }
                    }
                    if (best != null)
                    {
                        gathered.Add(best);
                        best.candidate = true;
                        found = true;
                    }
                }
                // Keeps the gathered segment whose far end points most directly away from
                // backDirection. A far end straight ahead gives a larger angle than one at a right
                // angle.
                best = null;
                double bestAngle = double.MinValue;
                foreach (Triangle segment in gathered)
                {
                    Vector3d farEnd = segment.p[segment.nextIndex];
                    double dx = farEnd.X - lastCoord.X;
                    double dy = farEnd.Y - lastCoord.Y;
                    double dz = farEnd.Z - lastCoord.Z;
                    Vector3d direction = new Vector3d(dx, dy, dz);
                    direction.NormalizeInPlace();
                    double angle = Vector3d.Angle(backDirection, direction);
                    if (angle > bestAngle)
                    {
                        best = segment;
                        bestAngle = angle;
                    }
                }
                if (best == null)
                {
                    return null;
                }
                // Consumed even if rejected below, so the next pass only looks at the remaining
                // segments.
                best.processed = true;
                Vector3d nextEnd = best.p[best.nextIndex];
                double stepX = nextEnd.X - lastCoord.X;
                double stepY = nextEnd.Y - lastCoord.Y;
                double stepZ = nextEnd.Z - lastCoord.Z;
                Vector3d step = new Vector3d(stepX, stepY, stepZ);
                // A far end within 1E-07 of lastCoord adds no length; the segment is dropped and
                // the search repeats.
                if (!(step.Length() <= 1E-07))
                {
                    step.NormalizeInPlace();
                    double turn = Vector3d.Angle(backDirection, step);
                    double normalTurn = Vector3d.Angle(lastNormal, best.normal);
                    // Rejects a step whose direction lies within 0.01 of the arrival direction,
                    // i.e. one that doubles back, unless its triangle's normal differs from
                    // lastNormal by more than 135.
                    if (turn > 0.01 || normalTurn > 135.0)
                    {
                        chosen = best;
                        nextCoord = nextEnd;
                    }
                    if (chosen != null)
                    {
                        break;
                    }
                }
            }
            // Updates lastNormal so the next step's normal test compares against this segment's
            // triangle.
            chosen.processed = true;
            lastNormal = chosen.normal;
            return nextCoord;
        }

        /// <summary>
        /// Returns the next outline point, or null when the outline has closed or no continuation
        /// exists; callers tell these apart through polygonClosed.
        /// </summary>
        public Vector3d GetNextPolygonCoord()
        {
            Vector3d coord = null;
            if (polygonCoordNum == 0)
            {
                coord = curTriangle.p[0];
                startCoord = coord;
                polygonCoordNum = 1;
                lastLastCoord = coord;
                return coord;
            }
            if (polygonCoordNum == 1)
            {
                coord = curTriangle.p[1];
                polygonCoordNum = 2;
                lastCoord = coord;
                lastNormal = curTriangle.normal;
                return coord;
            }
            // Tries tolerances from 1E-06 upward in steps of 1.999E-05, about a hundred tries
            // ending near 0.002, so exact joins win over gaps. A failed try can still consume
            // rejected segments, leaving fewer for later tries.
            for (double gapTol = 1E-06; gapTol <= 0.002; gapTol += 1.999E-05)
            {
                coord = GetNextCoord(gapTol);
                if (coord != null)
                {
                    break;
                }
            }
            if (coord == null)
            {
                return null;
            }
            if (!AddPolygonCoord(coord))
            {
                return null;
            }
            // The history shifts only for accepted points, so backDirection always uses the last
            // two emitted points.
            lastLastCoord = lastCoord;
            lastCoord = coord;
            return coord;
        }
    }

    /// <summary>
    /// Plane-crossing segments of the current mesh, rebuilt on each build and shared with
    /// SurfaceWalk through capTool.
    /// </summary>
    private List<Triangle> triangles = new List<Triangle>();

    private Matrix4x4 meshTransform;

    /// <summary>
    /// GetPlaneDistance evaluates A·x + B·y + C·z + D, which is a true distance only when (A, B, C)
    /// has unit length.
    /// </summary>
    private double planeA;

    private double planeB;

    private double planeC;

    private double planeD;

    /// <summary>
    /// Direction along which MoveOffPlane shifts points; it is also handed to CapInData.
    /// </summary>
    private Vector3d planeNormal;

    /// <summary>
    /// Scratch buffer reused for every triangle: up to three edge crossings followed by the three
    /// corners, so six slots suffice.
    /// </summary>
    private readonly Vector3d[] intersectionPoints = new Vector3d[6];

    private void ClearTriangles()
    {
        triangles.Clear();
    }

    /// <summary>
    /// Plane tests run on transformed positions, so the plane coefficients must be in the same
    /// space as the output of transform.
    /// </summary>
    public CapInData BuildCapPolygonsForCurrentMesh(PartMesh mesh, Matrix4x4 transform, Vector3d planeNormal, double planeA, double planeB, double planeC, double planeD)
    {
        this.planeNormal = planeNormal;
        this.planeA = planeA;
        this.planeB = planeB;
        this.planeC = planeC;
        this.planeD = planeD;
        meshTransform = transform;
        ClearTriangles();
        for (int i = 0; i < mesh.FaceCount; i++)
        {
            TriStripFace face = mesh.GetFace(i);
            if (face.StripData.Count > 0)
            {
                AddFaceTriangles(face, mesh);
            }
        }
        CapInData capInData = new CapInData(planeNormal);
        Triangle triangle;
        // Each walk starts at the first unprocessed segment; segments consumed or rejected by
        // earlier walks never start one.
        while ((triangle = GetNextUnprocessedTriangle()) != null)
        {
            List<Vector3d> list = new List<Vector3d>();
            SurfaceWalk surfaceWalk = new SurfaceWalk(triangle, this);
            surfaceWalk.polygonClosed = false;
            bool keep = true;
            Vector3d nextPolygonCoord;
            while ((nextPolygonCoord = surfaceWalk.GetNextPolygonCoord()) != null)
            {
                // Any point within 1E-06 of a point in an outline already accepted drops the
                // current outline entirely. Once keep is false the outline can never be added.
                foreach (List<Vector3d> polygon in capInData.polygons)
                {
                    foreach (Vector3d item in polygon)
                    {
                        if (GetLength(nextPolygonCoord, item) < 1E-06)
                        {
                            list.Clear();
                            keep = false;
                            break;
                        }
                    }
                    if (!keep)
                    {
                        break;
                    }
                }
                if (!keep)
                {
                    break;
                }
                list.Add(nextPolygonCoord);
            }
            // A walk that stopped at a dead end rather than back at its start yields nothing, even
            // if it collected points.
            if (!surfaceWalk.polygonClosed)
            {
                list.Clear();
                keep = false;
            }
            // Three points are the minimum for an area; the closing point is not added, so a
            // triangular outline has exactly three entries.
            if (keep && list.Count > 2)
            {
                capInData.polygons.Add(list);
            }
        }
        return capInData;
    }

    /// <summary>
    /// Marks the returned segment processed, so repeated calls pass through the list once and then
    /// return null.
    /// </summary>
    private Triangle GetNextUnprocessedTriangle()
    {
        foreach (Triangle item in triangles)
        {
            if (!item.processed)
            {
                item.processed = true;
                return item;
            }
        }
        return null;
    }

    /// <summary>
    /// Points closer than 2E-06 to the plane are shifted along planeNormal with scale -(distance +
    /// 2E-06). If planeNormal is the unit form of (A, B, C), a point at 5E-07 ends at -2E-06,
    /// outside the ±1E-06 band used by the crossing tests. Farther points are returned unchanged.
    /// </summary>
    private static Vector3d MoveOffPlane(Vector3d c, CapPartVersion1 tool)
    {
        Vector3d copy = new Vector3d(c);
        double distance = tool.GetPlaneDistance(c);
        if (Math.Abs(distance) < 2E-06)
        {
            double offset = distance + 2E-06;
            return copy.ScaleAndAdd(tool.planeNormal, -offset);
        }
        return c;
    }

    /// <summary>
    /// Decodes each strip with a three-slot ring in which slot2 receives the newest vertex over the
    /// oldest one, and swaps the first two corners on odd triangles to keep winding. For strip v0
    /// v1 v2 v3 this gives (v0, v1, v2) then (v2, v1, v3).
    /// </summary>
    private void AddFaceTriangles(TriStripFace ts, PartMesh mesh)
    {
        for (int i = 0; i < ts.StripData.Count; i++)
        {
            TriStrip triStrip = ts.StripData[i];
            // Strips with fewer than three vertices form no triangle.
            if (triStrip.vertexList.Count <= 2)
            {
                continue;
            }
            int slot0 = 0;
            int slot1 = 1;
            int slot2 = 2;
            int[] window = new int[3];
            window[slot0] = triStrip.vertexList[0];
            window[slot1] = triStrip.vertexList[1];
            bool evenTriangle = true;
            for (int j = 2; j < triStrip.vertexList.Count; j++)
            {
                window[slot2] = triStrip.vertexList[j];
                int firstSlot;
                int secondSlot;
                if (evenTriangle)
                {
                    firstSlot = slot0;
                    secondSlot = slot1;
                    evenTriangle = false;
                }
                else
                {
                    firstSlot = slot1;
                    secondSlot = slot0;
                    evenTriangle = true;
                }
                int vertex0 = window[firstSlot];
                int vertex1 = window[secondSlot];
                int vertex2 = window[slot2];
                // Vertex indices map to shared positions through Vertex2PositionMap, and each
                // position is transformed before the plane tests.
                Coords3f coords3f = mesh.PositionList[mesh.Vertex2PositionMap[vertex0]];
                Vector3d p0 = meshTransform.TransformPosition(new Vector3d(coords3f.x, coords3f.y, coords3f.z));
                p0 = MoveOffPlane(p0, this);
                coords3f = mesh.PositionList[mesh.Vertex2PositionMap[vertex1]];
                Vector3d p1 = meshTransform.TransformPosition(new Vector3d(coords3f.x, coords3f.y, coords3f.z));
                p1 = MoveOffPlane(p1, this);
                coords3f = mesh.PositionList[mesh.Vertex2PositionMap[vertex2]];
                Vector3d p2 = meshTransform.TransformPosition(new Vector3d(coords3f.x, coords3f.y, coords3f.z));
                p2 = MoveOffPlane(p2, this);
                double d0 = GetPlaneDistance(p0);
                double d1 = GetPlaneDistance(p1);
                double d2 = GetPlaneDistance(p2);
                // A triangle lying wholly on one side, beyond the band, cannot cross the plane.
                if (TouchesPlane(d0, d1, d2))
                {
                    int count = 0;
                    Vector3d crossing0 = GetEdgeIntersection(d0, d1, p0, p1);
                    if (crossing0 != null)
                    {
                        intersectionPoints[count++] = crossing0;
                    }
                    Vector3d crossing1 = GetEdgeIntersection(d1, d2, p1, p2);
                    if (crossing1 != null)
                    {
                        intersectionPoints[count++] = crossing1;
                    }
                    Vector3d crossing2 = GetEdgeIntersection(d2, d0, p2, p0);
                    if (crossing2 != null)
                    {
                        intersectionPoints[count++] = crossing2;
                    }
                    intersectionPoints[count++] = p0;
                    intersectionPoints[count++] = p1;
                    intersectionPoints[count++] = p2;
                    // Picks the two candidates closest to the plane, and both must be within 1E-06
                    // to form a segment; a triangle crossed on two edges therefore yields those
                    // two crossing points.
                    double nearestDistance = double.MaxValue;
                    int nearestIndex = 0;
                    for (int k = 0; k < count; k++)
                    {
                        double distance = Math.Abs(GetPlaneDistance(intersectionPoints[k]));
                        if (distance < nearestDistance)
                        {
                            nearestDistance = distance;
                            nearestIndex = k;
                        }
                    }
                    double secondDistance = double.MaxValue;
                    int secondIndex = 0;
                    for (int l = 0; l < count; l++)
                    {
                        if (l != nearestIndex)
                        {
                            double distance = Math.Abs(GetPlaneDistance(intersectionPoints[l]));
                            if (distance < secondDistance)
                            {
                                secondDistance = distance;
                                secondIndex = l;
                            }
                        }
                    }
                    if (nearestDistance < 1E-06 && secondDistance < 1E-06)
                    {
                        Vector3d end0 = intersectionPoints[nearestIndex];
                        Vector3d end1 = intersectionPoints[secondIndex];
                        Triangle triangle = new Triangle(end0, end1, new Coords3f(p0), new Coords3f(p1), new Coords3f(p2));
                        if (IsValidTriangle(triangle))
                        {
                            triangles.Add(triangle);
                        }
                    }
                }
                // Rotates all three slots by one so the next vertex overwrites the oldest.
                slot0 = ((slot0 != 2) ? (slot0 + 1) : 0);
                slot1 = ((slot1 != 2) ? (slot1 + 1) : 0);
                slot2 = ((slot2 != 2) ? (slot2 + 1) : 0);
            }
        }
    }

    /// <summary>
    /// Returns true unless all three distances lie beyond 1E-06 on the same side; a corner inside
    /// the band, or corners on both sides, count as touching.
    /// </summary>
    private bool TouchesPlane(double d0, double d1, double d2)
    {
        if (d0 > 1E-06 && d1 > 1E-06 && d2 > 1E-06)
        {
            return false;
        }
        if (d0 < -1E-06 && d1 < -1E-06 && d2 < -1E-06)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Checks the corners, not the segment ends: any side shorter than 4E-07 rejects the triangle.
    /// </summary>
    private bool IsValidTriangle(Triangle t)
    {
        Vector3d v = new Vector3d(t.c0.x, t.c0.y, t.c0.z);
        Vector3d v2 = new Vector3d(t.c1.x, t.c1.y, t.c1.z);
        Vector3d v3 = new Vector3d(t.c2.x, t.c2.y, t.c2.z);
        double length = GetLength(v, v2);
        double length2 = GetLength(v2, v3);
        double length3 = GetLength(v3, v);
        if (length < 4E-07 || length2 < 4E-07 || length3 < 4E-07)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns a crossing only when one end is above 1E-06 and the other below -1E-06; an end
    /// inside the band sets neither flag, so the edge gives null.
    /// </summary>
    private Vector3d GetEdgeIntersection(double dist0, double dist1, Vector3d endA, Vector3d endB)
    {
        bool above = false;
        bool below = false;
        if (dist0 > 1E-06)
        {
            above = true;
        }
        else if (dist0 < -1E-06)
        {
            below = true;
        }
        if (dist1 > 1E-06)
        {
            above = true;
        }
        else if (dist1 < -1E-06)
        {
            below = true;
        }
        if (above && below)
        {
            return IntersectSegmentWithPlane(endA, endB);
        }
        return null;
    }

    /// <summary>
    /// Solves f(d0 + t·(d1 − d0)) = 0 for the plane function f: the denominator expands to f(d0) −
    /// f(d1), so t = f(d0) / (f(d0) − f(d1)). For example, f(d0) = 2 and f(d1) = −1 give t = 2/3.
    /// Callers pass ends on opposite sides, so the denominator is not zero.
    /// </summary>
    private Vector3d IntersectSegmentWithPlane(Vector3d d0, Vector3d d1)
    {
        double x = d0.X;
        double y = d0.Y;
        double z = d0.Z;
        double x2 = d1.X;
        double y2 = d1.Y;
        double z2 = d1.Z;
        double t = (planeD + planeA * x + planeB * y + planeC * z) / (planeA * x - planeA * x2 + planeB * y - planeB * y2 + planeC * z - planeC * z2);
        double x3 = x + (x2 - x) * t;
        double y3 = y + (y2 - y) * t;
        double z3 = z + (z2 - z) * t;
        return new Vector3d(x3, y3, z3);
    }

    private static double GetLength(Vector3d c0, Vector3d c1)
    {
        double dx = c1.X - c0.X;
        double dy = c1.Y - c0.Y;
        double dz = c1.Z - c0.Z;
        return Math.Sqrt(dx * dx + dy * dy + dz * dz);
    }

    /// <summary>
    /// Signed value of the plane equation; it is positive on the side that (A, B, C) points to.
    /// </summary>
    private double GetPlaneDistance(Vector3d c)
    {
        return planeA * c.X + planeB * c.Y + planeC * c.Z + planeD;
    }
}
