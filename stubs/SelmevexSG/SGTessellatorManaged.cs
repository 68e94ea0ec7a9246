// Stand-in for the managed wrapper of the native SelmevexSG tessellator (which fills cap outlines
// through OpenGL's GLU tessellator), not rebuilt here. It hands the outlines on to Clipper2.
using System;
using System.Collections.Generic;
using Clipper2Lib;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility.Math;

namespace SelmevexSG
{
    /// <summary>
    /// Fills closed cap outlines with triangles.
    /// </summary>
    public class SGTessellatorManaged
    {
        /// <summary>The outlines are scaled to this extent, so Clipper's 2 decimal places are fine.</summary>
        private const double s_scaledExtent = 1e6;

        /// <summary>
        /// Triangulates the outlines on their plane, nested outlines being holes (even-odd); each
        /// triangle is wound so its normal follows the plane normal.
        /// </summary>
        public CapOutData CapWithOpenGL(CapInData capInData)
        {
            var result = new CapOutData(capInData.planeNormal);
            var normal = new Vector3d(capInData.planeNormal);
            normal.NormalizeInPlace();
            if (normal.Length() == 0.0)
            {
                return result;
            }
            // u, v, normal are right-handed, so a counter-clockwise triangle in (u, v) faces along the normal.
            var axis = Math.Abs(normal.X) < 0.9 ? new Vector3d(1, 0, 0) : new Vector3d(0, 1, 0);
            var u = normal.Cross(axis);
            u.NormalizeInPlace();
            var v = normal.Cross(u);

            var projected = new List<List<PointD>>();
            double offset = 0.0;
            int pointCount = 0;
            double minU = double.MaxValue, minV = double.MaxValue, maxU = double.MinValue, maxV = double.MinValue;
            foreach (var polygon in capInData.polygons)
            {
                var path = new List<PointD>();
                foreach (var p in polygon)
                {
                    var point = new PointD(Dot(p, u), Dot(p, v));
                    minU = Math.Min(minU, point.x);
                    minV = Math.Min(minV, point.y);
                    maxU = Math.Max(maxU, point.x);
                    maxV = Math.Max(maxV, point.y);
                    offset += Dot(p, normal);
                    pointCount++;
                    path.Add(point);
                }
                projected.Add(path);
            }
            double extent = Math.Max(maxU - minU, maxV - minV);
            if (pointCount == 0 || !(extent > 0.0))
            {
                return result;
            }
            offset /= pointCount;
            double scale = s_scaledExtent / extent;

            var paths = new PathsD();
            foreach (var path in projected)
            {
                var scaled = new PathD();
                foreach (var point in path)
                {
                    scaled.Add(new PointD((point.x - minU) * scale, (point.y - minV) * scale));
                }
                paths.Add(scaled);
            }
            var region = Clipper.Union(paths, FillRule.EvenOdd);
            if (region.Count == 0 || Clipper.Triangulate(region, 2, out PathsD triangles, true) != TriangulateResult.success)
            {
                return result;
            }

            foreach (var triangle in triangles)
            {
                if (triangle.Count != 3)
                {
                    continue;
                }
                double area = Clipper.Area(triangle);
                if (area == 0.0)
                {
                    continue;
                }
                int[] order = area > 0.0 ? new[] { 0, 1, 2 } : new[] { 0, 2, 1 };
                foreach (var i in order)
                {
                    double pu = triangle[i].x / scale + minU;
                    double pv = triangle[i].y / scale + minV;
                    result.triangleCoords.Add(new Vector3d().ScaleAndAdd(u, pu).ScaleAndAdd(v, pv).ScaleAndAdd(normal, offset));
                }
            }
            return result;
        }

        private static double Dot(Vector3d a, Vector3d b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }
    }
}
