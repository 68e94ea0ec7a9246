using System;
using System.Collections.Generic;
using System.Reflection;
using Selmevex.Core.Framework;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Component.Render.Implementation.Toolkits;

public class CapPartVersion1 : ICapPart
{
    [Obfuscation(Exclude = true)]
    private class Triangle
    {
        /// <summary>
        /// The two ends of this triangle's cut segment, which lie on the section plane. c0 to c2
        /// are the triangle's vertices after transformation.
        /// </summary>
        public readonly Vector3d[] p;

        public int curIndex;

        public int nextIndex;

        public double curLength;

        public double nextLength;

        public bool candidate;

        public Coords3f c0;

        public Coords3f c1;

        public Coords3f c2;

        public Vector3d normal;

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
        /// The normal is built from normalized edge vectors c0 to c1 and c0 to c2, so it follows
        /// the winding order of c0, c1, c2.
        /// </summary>
        private void CalcNormal()
        {
            Vector3d vector3d = new Vector3d();
            Vector3d vector3d2 = new Vector3d();
            vector3d.X = c1.x - c0.x;
            vector3d.Y = c1.y - c0.y;
            vector3d.Z = c1.z - c0.z;
            vector3d.NormalizeInPlace();
            vector3d2.X = c2.x - c0.x;
            vector3d2.Y = c2.y - c0.y;
            vector3d2.Z = c2.z - c0.z;
            vector3d2.NormalizeInPlace();
            normal = vector3d.Cross(vector3d2);
            normal.NormalizeInPlace();
        }
    }

    [Obfuscation(Exclude = true)]
    private class SurfaceWalk
    {
        private readonly CapPartVersion1 capTool;

        private readonly Triangle curTriangle;

        private int polygonCoordNum;

        private Vector3d startCoord;

        private Vector3d lastCoord;

        private Vector3d lastLastCoord;

        public bool polygonClosed;

        public Vector3d lastNormal;

        public SurfaceWalk(Triangle triangle, CapPartVersion1 capTool)
        {
            triangle.processed = true;
            this.capTool = capTool;
            curTriangle = triangle;
        }

        private bool CoordsAreSame(Vector3d c0, Vector3d c1)
        {
            // This check has a side effect: a match sets polygonClosed, and the caller reads that
            // flag to decide whether the outline is kept.
            if (Math.Abs(c1.X - c0.X) < 1E-06 && Math.Abs(c1.Y - c0.Y) < 1E-06 && Math.Abs(c1.Z - c0.Z) < 1E-06)
            {
                polygonClosed = true;
                return true;
            }
            return false;
        }

        private bool AddPolygonCoord(Vector3d coord)
        {
            if (CoordsAreSame(coord, startCoord))
            {
                return false;
            }
            return true;
        }

        private Vector3d GetNextCoord(double gapTol)
        {
            Triangle triangle = null;
            Vector3d result = null;
            double num = lastLastCoord.X - lastCoord.X;
            double num2 = lastLastCoord.Y - lastCoord.Y;
            double num3 = lastLastCoord.Z - lastCoord.Z;
            Vector3d dbgAvVec = new Vector3d(num, num2, num3);
            dbgAvVec.NormalizeInPlace();
            while (true)
            {
                Triangle triangle2;
                List<Triangle> list = new List<Triangle>();
                foreach (Triangle tri in capTool.triangles)
                {
                    if (!tri.processed)
                    {
                        tri.candidate = false;
                    }
                }
                bool flag = true;
                // Collects every unprocessed segment with an endpoint within gapTol of the current
                // point, nearest first. Setting candidate excludes a segment from later passes of
                // this gather. A segment whose two ends are equally far away is never gathered.
                while (flag)
                {
                    double num4 = double.MaxValue;
                    flag = false;
                    triangle2 = null;
                    foreach (Triangle item in capTool.triangles)
                    {
                        if (item.processed || item.candidate)
                        {
                            continue;
                        }
                        Vector3d v0 = item.p[0];
                        Vector3d v1 = item.p[1];
                        double num5 = GetLength(v0, lastCoord);
                        double num6 = GetLength(v1, lastCoord);
                        if ((!(num5 < gapTol) || !(num5 < num4)) && (!(num6 < gapTol) || !(num6 < num4)))
                        {
                            continue;
                        }
                        if (num5 < num6)
                        {
                            num4 = num5;
                            item.curIndex = 0;
                            item.nextIndex = 1;
                            item.curLength = num5;
                            item.nextLength = num6;
                            triangle2 = item;
                        }
                        else if (num6 < num5)
                        {
                            num4 = num6;
                            item.curIndex = 1;
                            item.nextIndex = 0;
                            item.curLength = num6;
                            item.nextLength = num5;
                            triangle2 = item;
                        }
                    }
                    if (triangle2 != null)
                    {
                        list.Add(triangle2);
                        triangle2.candidate = true;
                        flag = true;
                    }
                }
                triangle2 = null;
                double num7 = double.MinValue;
                // Among the gathered segments, picks the one whose far end makes the largest angle
                // with the direction back to the previous point. This is the segment that turns
                // least away from straight ahead.
                foreach (Triangle item2 in list)
                {
                    Vector3d v = item2.p[item2.nextIndex];
                    double num8 = v.X - lastCoord.X;
                    double num9 = v.Y - lastCoord.Y;
                    double num10 = v.Z - lastCoord.Z;
                    Vector3d dbgAvVec2 = new Vector3d(num8, num9, num10);
                    dbgAvVec2.NormalizeInPlace();
                    double num11 = Vector3d.Angle(dbgAvVec, dbgAvVec2);
                    if (num11 > num7)
                    {
                        triangle2 = item2;
                        num7 = num11;
                    }
                }
                if (triangle2 == null)
                {
                    return null;
                }
                triangle2.processed = true;
                Vector3d v2 = triangle2.p[triangle2.nextIndex];
                double num12 = v2.X - lastCoord.X;
                double num13 = v2.Y - lastCoord.Y;
                double num14 = v2.Z - lastCoord.Z;
                Vector3d dbgAvVec3 = new Vector3d(num12, num13, num14);
                // A segment whose far end lies within 1E-07 of the current point adds nothing, so
                // it stays processed and the outer loop searches again. Each pass removes at least
                // one triangle, so the loop ends once no candidates remain.
                if (!(dbgAvVec3.Length() <= 1E-07))
                {
                    dbgAvVec3.NormalizeInPlace();
                    double num15 = Vector3d.Angle(dbgAvVec, dbgAvVec3);
                    double num16 = Vector3d.Angle(lastNormal, triangle2.normal);
                    // A segment that continues straight on, with an angle of 0.01 or less to the
                    // back direction, is only taken if the triangle normal turns by more than 135
                    // degrees. Otherwise it is marked processed and the search repeats without it,
                    // so such segments are consumed rather than followed.
                    if (num15 > 0.01 || num16 > 135.0)
                    {
                        triangle = triangle2;
                        result = v2;
                    }
                    if (triangle != null)
                    {
                        break;
                    }
                }
            }
            triangle.processed = true;
            lastNormal = triangle.normal;
            return result;
        }

        public Vector3d GetNextPolygonCoord()
        {
            Vector3d vector3d = null;
            // The first two points of every outline are the two ends of the seed triangle's
            // segment, taken in stored order. The previous-direction tracking starts from them.
            if (polygonCoordNum == 0)
            {
                vector3d = curTriangle.p[0];
                startCoord = vector3d;
                polygonCoordNum = 1;
                lastLastCoord = vector3d;
                return vector3d;
            }
            if (polygonCoordNum == 1)
            {
                vector3d = curTriangle.p[1];
                polygonCoordNum = 2;
                lastCoord = vector3d;
                lastNormal = curTriangle.normal;
                return vector3d;
            }
            // Widens the endpoint-matching tolerance in steps of 1.999E-05 from 1E-06 up to 0.002,
            // about 101 tries, and stops at the first tolerance that yields a next point. Tight
            // joins are always preferred over loose ones.
            for (double num = 1E-06; num <= 0.002; num += 1.999E-05)
            {
                vector3d = GetNextCoord(num);
                if ((object)vector3d != null)
                {
                    break;
                }
            }
            if ((object)vector3d == null)
            {
                return null;
            }
            // Reaching the start coordinate again closes the outline. The closing point is not
            // returned, so the start point is never listed twice.
            if (!AddPolygonCoord(vector3d))
            {
                return null;
            }
            lastLastCoord = lastCoord;
            lastCoord = vector3d;
            return vector3d;
        }
    }

    private List<Triangle> triangles = new List<Triangle>();

    private Matrix4x4 meshTransform;

    private double planeA;

    private double planeB;

    private double planeC;

    private double planeD;

    private Vector3d planeNormal;

    private readonly Vector3d[] intersectionPoints = new Vector3d[6];

    private void ClearTriangles()
    {
        triangles.Clear();
    }

    public CapInData BuildCapPolygonsForCurrentMesh(PartMesh mesh, Matrix4x4 transform, Vector3d planeNormal, double planeA, double planeB, double planeC, double planeD)
    {
        this.planeNormal = planeNormal;
        this.planeA = planeA;
        this.planeB = planeB;
        this.planeC = planeC;
        this.planeD = planeD;
        meshTransform = transform;
        // The triangle list is rebuilt on every call, so the instance holds state from one cut at
        // a time and is not reentrant.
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
        while ((triangle = GetNextUnprocessedTriangle()) != null)
        {
            List<Vector3d> list = new List<Vector3d>();
            SurfaceWalk surfaceWalk = new SurfaceWalk(triangle, this);
            surfaceWalk.polygonClosed = false;
            bool flag = true;
            Vector3d nextPolygonCoord;
            while ((object)(nextPolygonCoord = surfaceWalk.GetNextPolygonCoord()) != null)
            {
                // Any point within 1E-06 of a point in an outline already accepted drops the
                // current outline entirely. Once flag is false the outline can never be added.
                foreach (List<Vector3d> polygon in capInData.polygons)
                {
                    foreach (Vector3d item in polygon)
                    {
                        if (GetLength(nextPolygonCoord, item) < 1E-06)
                        {
                            list.Clear();
                            flag = false;
                            break;
                        }
                    }
                    if (!flag)
                    {
                        break;
                    }
                }
                if (!flag)
                {
                    break;
                }
                list.Add(nextPolygonCoord);
            }
            if (!surfaceWalk.polygonClosed)
            {
                list.Clear();
                flag = false;
            }
            // An outline needs at least three points to form a fillable area.
            if (flag && list.Count > 2)
            {
                capInData.polygons.Add(list);
            }
        }
        return capInData;
    }

    /// <summary>
    /// Marks the returned triangle processed, so each triangle seeds at most one walk. Triangles
    /// consumed by earlier walks are never used as seeds.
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

    private static Vector3d MoveOffPlane(Vector3d c, CapPartVersion1 cpt)
    {
        Vector3d vector3d = new Vector3d(c);
        double num = cpt.GetPlaneDistance(c);
        // Vertices within 2E-06 of the plane are shifted to the side opposite planeNormal, ending
        // about 2E-06 from the plane. This keeps exact on-plane vertices from producing
        // zero-length or duplicate crossings. If planeNormal is not the unit normal of (A,B,C),
        // the shifted distance will differ.
        if (Math.Abs(num) < 2E-06)
        {
            double a = num + 2E-06;
            return vector3d.ScaleAndAdd(cpt.planeNormal, 0.0 - a);
        }
        return c;
    }

    private void AddFaceTriangles(TriStripFace ts, PartMesh mesh)
    {
        for (int i = 0; i < ts.StripData.Count; i++)
        {
            TriStrip triStrip = ts.StripData[i];
            if (triStrip.vertexList.Count <= 2)
            {
                continue;
            }
            int num = 0;
            int num2 = 1;
            int num3 = 2;
            int[] array = new int[3];
            array[num] = triStrip.vertexList[0];
            array[num2] = triStrip.vertexList[1];
            bool flag = true;
            for (int j = 2; j < triStrip.vertexList.Count; j++)
            {
                array[num3] = triStrip.vertexList[j];
                int num4;
                int num5;
                // Strip triangles alternate their winding. Swapping the first two indices on every
                // other triangle keeps a consistent orientation, and with it the sign of the
                // normal.
                if (flag)
                {
                    num4 = num;
                    num5 = num2;
                    flag = false;
                }
                else
                {
                    num4 = num2;
                    num5 = num;
                    flag = true;
                }
                int i2 = array[num4];
                int i3 = array[num5];
                int i4 = array[num3];
                Coords3f coords3f = mesh.PositionList[mesh.Vertex2PositionMap[i2]];
                Vector3d vector3d = meshTransform.TransformPosition(new Vector3d(coords3f.x, coords3f.y, coords3f.z));
                vector3d = MoveOffPlane(vector3d, this);
                coords3f = mesh.PositionList[mesh.Vertex2PositionMap[i3]];
                Vector3d vector3d2 = meshTransform.TransformPosition(new Vector3d(coords3f.x, coords3f.y, coords3f.z));
                vector3d2 = MoveOffPlane(vector3d2, this);
                coords3f = mesh.PositionList[mesh.Vertex2PositionMap[i4]];
                Vector3d vector3d3 = meshTransform.TransformPosition(new Vector3d(coords3f.x, coords3f.y, coords3f.z));
                vector3d3 = MoveOffPlane(vector3d3, this);
                double num6 = GetPlaneDistance(vector3d);
                double num7 = GetPlaneDistance(vector3d2);
                double num8 = GetPlaneDistance(vector3d3);
                if (TouchesPlane(num6, num7, num8))
                {
                    int num9 = 0;
                    Vector3d vector3d4 = GetEdgeIntersection(num6, num7, vector3d, vector3d2);
                    if ((object)vector3d4 != null)
                    {
                        intersectionPoints[num9++] = vector3d4;
                    }
                    Vector3d vector3d5 = GetEdgeIntersection(num7, num8, vector3d2, vector3d3);
                    if ((object)vector3d5 != null)
                    {
                        intersectionPoints[num9++] = vector3d5;
                    }
                    Vector3d vector3d6 = GetEdgeIntersection(num8, num6, vector3d3, vector3d);
                    if ((object)vector3d6 != null)
                    {
                        intersectionPoints[num9++] = vector3d6;
                    }
                    // The three vertices are appended after the edge crossings, so the two points
                    // nearest the plane are chosen from up to six. When fewer than two edges
                    // cross, on-plane vertices can still supply the segment. The buffer holds 6,
                    // which covers 3 crossings plus 3 vertices.
                    intersectionPoints[num9++] = vector3d;
                    intersectionPoints[num9++] = vector3d2;
                    intersectionPoints[num9++] = vector3d3;
                    double num10 = double.MaxValue;
                    int num11 = 0;
                    for (int k = 0; k < num9; k++)
                    {
                        double num12 = Math.Abs(GetPlaneDistance(intersectionPoints[k]));
                        if (num12 < num10)
                        {
                            num10 = num12;
                            num11 = k;
                        }
                    }
                    double num13 = double.MaxValue;
                    int num14 = 0;
                    for (int l = 0; l < num9; l++)
                    {
                        if (l != num11)
                        {
                            double num15 = Math.Abs(GetPlaneDistance(intersectionPoints[l]));
                            if (num15 < num13)
                            {
                                num13 = num15;
                                num14 = l;
                            }
                        }
                    }
                    // Both chosen points must lie within 1E-06 of the plane. Otherwise the
                    // triangle touches the plane without forming a segment and is skipped.
                    if (num10 < 1E-06 && num13 < 1E-06)
                    {
                        Vector3d vector3d7 = intersectionPoints[num11];
                        Vector3d vector3d8 = intersectionPoints[num14];
                        Triangle triangle = new Triangle(vector3d7, vector3d8, new Coords3f(vector3d), new Coords3f(vector3d2), new Coords3f(vector3d3));
                        if (IsValidTriangle(triangle))
                        {
                            triangles.Add(triangle);
                        }
                    }
                }
                // The three slots rotate through 0, 1, 2, so the slot just written becomes one of
                // the two kept. For the next vertex, the oldest index is overwritten.
                num = ((num != 2) ? (num + 1) : 0);
                num2 = ((num2 != 2) ? (num2 + 1) : 0);
                num3 = ((num3 != 2) ? (num3 + 1) : 0);
            }
        }
    }

    /// <summary>
    /// Rejects a triangle only when all three distances are beyond 1E-06 on the same side.
    /// Triangles with a vertex near the plane always pass.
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

    private bool IsValidTriangle(Triangle t)
    {
        Vector3d v = new Vector3d(t.c0.x, t.c0.y, t.c0.z);
        Vector3d v2 = new Vector3d(t.c1.x, t.c1.y, t.c1.z);
        Vector3d v3 = new Vector3d(t.c2.x, t.c2.y, t.c2.z);
        double length = GetLength(v, v2);
        double length2 = GetLength(v2, v3);
        double length3 = GetLength(v3, v);
        // Drops triangles with any edge shorter than 4E-07, since their normal from the cross
        // product would be undefined.
        if (length < 4E-07 || length2 < 4E-07 || length3 < 4E-07)
        {
            return false;
        }
        return true;
    }

    private Vector3d GetEdgeIntersection(double dist0, double dist1, Vector3d endA, Vector3d endB)
    {
        bool flag = false;
        bool flag2 = false;
        if (dist0 > 1E-06)
        {
            flag = true;
        }
        else if (dist0 < -1E-06)
        {
            flag2 = true;
        }
        if (dist1 > 1E-06)
        {
            flag = true;
        }
        else if (dist1 < -1E-06)
        {
            flag2 = true;
        }
        if (flag && flag2)
        {
            return IntersectSegmentWithPlane(endA, endB);
        }
        return null;
    }

    private Vector3d IntersectSegmentWithPlane(Vector3d d0, Vector3d d1)
    {
        double x = d0.X;
        double y = d0.Y;
        double z = d0.Z;
        double x2 = d1.X;
        double y2 = d1.Y;
        double z2 = d1.Z;
        // The parameter along d0 to d1 is dist(d0) / (dist(d0) − dist(d1)). For example, distances
        // of 2 and -1 give t = 2/3. The callers only pass edges whose ends lie on opposite sides
        // by more than 1E-06, so the denominator is not zero.
        double num = (planeD + planeA * x + planeB * y + planeC * z) / (planeA * x - planeA * x2 + planeB * y - planeB * y2 + planeC * z - planeC * z2);
        double x3 = x + (x2 - x) * num;
        double y3 = y + (y2 - y) * num;
        double z3 = z + (z2 - z) * num;
        return new Vector3d(x3, y3, z3);
    }

    private static double GetLength(Vector3d c0, Vector3d c1)
    {
        double num = c1.X - c0.X;
        double num2 = c1.Y - c0.Y;
        double num3 = c1.Z - c0.Z;
        return Math.Sqrt(num * num + num2 * num2 + num3 * num3);
    }

    private double GetPlaneDistance(Vector3d c)
    {
        return planeA * c.X + planeB * c.Y + planeC * c.Z + planeD;
    }
}
