/*
 * Builds cap outlines where a cutting plane passes through a triangle-strip mesh. The public entry
 * point stores the plane and transform, then turns each strip triangle that crosses the plane into
 * a record holding its two plane crossing points and three directed edges keyed by position index.
 * A shared edge dictionary links each triangle to its neighbour across a reversed edge.
 * SurfaceWalk then chains crossing points from neighbour to neighbour until it gets back to its
 * starting edge. Each closed chain becomes one polygon, and any walk that fails to close makes the
 * whole build return null.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Selmevex.Core.Framework;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility.Math;
namespace Selmevex.Core.Component.Render.Implementation.Toolkits
{
	public class CapPartVersion2 : ICapPart
	{
		/// <summary>
		/// Directed edge between two position indices, so (a,b) and (b,a) are different keys. Two
		/// triangles that share an edge with consistent winding store it in opposite directions.
		/// </summary>
		private struct EdgeKey
		{
			public int From;

			public int To;

			public EdgeKey(int from, int to)
			{
				From = from;
				To = to;
			}

			public override bool Equals(object obj)
			{
				EdgeKey other = (EdgeKey)obj;
				return other.From == From && other.To == To;
			}

			/// <summary>
			/// Only From feeds the hash, so keys with the same start position share a bucket and
			/// Equals tells them apart.
			/// </summary>
			public override int GetHashCode()
			{
				return From;
			}
		}

		/// <summary>
		/// One directed edge of a crossing triangle, shared through the edges dictionary so a walk
		/// can find the triangle that owns the reversed edge.
		/// </summary>
		[Obfuscation(Exclude = true)]
		private class Edge
		{
			public EdgeKey indexes;

			/// <summary>
			/// Filled by the Triangle constructor. Each Edge is created for a single triangle, so
			/// in practice this holds one entry.
			/// </summary>
			public List<Triangle> triangle = new List<Triangle>();

			public Edge(EdgeKey indexes)
			{
				this.indexes = indexes;
			}
		}

		/// <summary>
		/// A point where the plane crosses a triangle edge, paired with the edge it lies on.
		/// </summary>
		[Obfuscation(Exclude = true)]
		private class Intersection
		{
			public Vector3d p;

			public Edge edge;

			public Intersection(Vector3d p, Edge edge)
			{
				this.p = p;
				this.edge = edge;
			}
		}

		[Obfuscation(Exclude = true)]
		private class Triangle
		{
			/// <summary>
			/// Always two slots, in the order the edges crossed the plane while the triangle was
			/// collected.
			/// </summary>
			public Intersection[] intersections;

			public Coords3f c0;

			public Coords3f c1;

			public Coords3f c2;

			public Vector3d normal;

			public bool processed;

			public Edge edge0;

			public Edge edge1;

			public Edge edge2;

			/// <summary>
			/// Registers itself on all three edges, which is how a walk gets from an edge back to
			/// its triangle.
			/// </summary>
			public Triangle(Intersection intersection0, Intersection intersection1, Coords3f c0, Coords3f c1, Coords3f c2, Edge e0, Edge e1, Edge e2)
			{
				intersections = new Intersection[2];
				intersections[0] = intersection0;
				intersections[1] = intersection1;
				this.c0 = c0;
				this.c1 = c1;
				this.c2 = c2;
				CalcNormal();
				edge0 = e0;
				edge1 = e1;
				edge2 = e2;
				edge0.triangle.Add(this);
				edge1.triangle.Add(this);
				edge2.triangle.Add(this);
			}

			/// <summary>
			/// Unit normal from the cross product of the normalized sides c0→c1 and c0→c2, so it
			/// follows the vertex winding.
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
		/// Traces one cap polygon from a seed triangle. The first two coordinates are the seed's
		/// crossings, and each later one is the far crossing of the neighbour across the last edge.
		/// </summary>
		[Obfuscation(Exclude = true)]
		private class SurfaceWalk
		{
			private readonly CapPartVersion2 capTool;

			private readonly Triangle curTriangle;

			private Edge lastEdge;

			/// <summary>
			/// Step counter: 0 gives the first crossing, 1 gives the second, and from 2 on the walk
			/// moves through neighbours.
			/// </summary>
			private int polygonCoordNum;

			private Edge startEdge;

			/// <summary>
			/// Set only when the walk reaches the reversed start edge. The caller treats a walk
			/// that ends without it as failure.
			/// </summary>
			public bool polygonClosed;

			private EdgeKey neighborEdgeIndexes;

			public SurfaceWalk(Triangle triangle, CapPartVersion2 capTool)
			{
				triangle.processed = true;
				this.capTool = capTool;
				curTriangle = triangle;
			}

			/// <summary>
			/// True when e1 is e0 walked backwards, which means the walk has arrived back at the
			/// seed's first edge and the loop is closed.
			/// </summary>
			private bool EdgesAreReversed(Edge e0, Edge e1)
			{
				int from0 = e0.indexes.From;
				int to0 = e0.indexes.To;
				int from1 = e1.indexes.From;
				int to1 = e1.indexes.To;
				if (from0 == to1 && to0 == from1)
				{
					polygonClosed = true;
					return true;
				}
				return false;
			}

			/// <summary>
			/// When the walk has closed, the new point lies on the same geometric edge as the first
			/// coordinate, so it is dropped to avoid repeating the start point.
			/// </summary>
			private bool AddPolygonCoord(Vector3d coord)
			{
				if (EdgesAreReversed(startEdge, lastEdge))
				{
					return false;
				}
				return true;
			}

			/// <summary>
			/// Looks up the reversed last edge, which is the neighbouring triangle across it. It
			/// returns that triangle's other crossing and moves lastEdge onto it. It returns null
			/// if there is no neighbour or the neighbour was already used.
			/// </summary>
			private Vector3d GetNextCoordFast(double gapTol)
			{
				neighborEdgeIndexes.From = lastEdge.indexes.To;
				neighborEdgeIndexes.To = lastEdge.indexes.From;
				Edge neighborEdge;
				if (capTool.edges.TryGetValue(neighborEdgeIndexes, out neighborEdge))
				{
					Triangle triangle = neighborEdge.triangle[0];
					if (!triangle.processed)
					{
						Intersection intersection2;
						// The neighbour's crossing on the shared edge matches the current point,
						// so the walk continues from its other crossing.
						if (triangle.intersections[0].edge == neighborEdge)
						{
							intersection2 = triangle.intersections[1];
						}
						else
						{
							intersection2 = triangle.intersections[0];
						}
						triangle.processed = true;
						lastEdge = intersection2.edge;
						return intersection2.p;
					}
				}
				return null;
			}

			private Vector3d GetNextCoord(double gapTol)
			{
				Vector3d nextCoordFast = GetNextCoordFast(gapTol);
				if (nextCoordFast != null)
				{
					return nextCoordFast;
				}
				return null;
			}

			/// <summary>
			/// Must be called repeatedly in order, and null ends the polygon. For example, three
			/// triangles forming a ring give crossings p0 and p1, then p2, and then null once the
			/// walk returns to the start edge.
			/// </summary>
			public Vector3d GetNextPolygonCoord()
			{
				Vector3d coord = null;
				if (polygonCoordNum == 0)
				{
					coord = curTriangle.intersections[0].p;
					startEdge = curTriangle.intersections[0].edge;
					polygonCoordNum = 1;
					return coord;
				}
				if (polygonCoordNum == 1)
				{
					coord = curTriangle.intersections[1].p;
					polygonCoordNum = 2;
					lastEdge = curTriangle.intersections[1].edge;
					return coord;
				}
				// A null here can mean an open boundary or a used neighbour; polygonClosed tells
				// the caller which case happened.
				coord = GetNextCoord(2E-3);
				if (coord == null)
				{
					return null;
				}
				if (!AddPolygonCoord(coord))
				{
					return null;
				}
				return coord;
			}
		}

		private List<Triangle> triangles = new List<Triangle>();

		private Dictionary<EdgeKey, Edge> edges = new Dictionary<EdgeKey, Edge>();

		private Matrix4x4 meshTransform;

		/// <summary>
		/// Plane coefficients: a point p gives A·x + B·y + C·z + D, positive on one side and
		/// negative on the other.
		/// </summary>
		private double coefA;

		private double coefB;

		private double coefC;

		private double coefD;

		private Vector3d cutNormal;

		/// <summary>
		/// Reused for every triangle. The Triangle constructor copies both references into its own
		/// array, so overwriting the buffer later does no harm.
		/// </summary>
		private readonly Intersection[] intersectionBuffer = new Intersection[2];

		private void Reset()
		{
			triangles.Clear();
			edges.Clear();
		}

		/// <summary>
		/// Returns null if a face has a repeated directed edge or if any walk fails to close.
		/// Otherwise it returns one polygon per closed loop.
		/// </summary>
		public CapInData BuildCapPolygonsForCurrentMesh(PartMesh mesh, Matrix4x4 transform, Vector3d planeNormal, double planeA, double planeB, double planeC, double planeD)
		{
			cutNormal = planeNormal;
			coefA = planeA;
			coefB = planeB;
			coefC = planeC;
			coefD = planeD;
			meshTransform = transform;
			Reset();
			for (int i = 0; i < mesh.FaceCount; i++)
			{
				TriStripFace face = mesh.GetFace(i);
				// Faces with no strips are skipped. A false result means the mesh edges could not
				// be paired up for walking.
				if (face.StripData.Count > 0 && !CollectFaceTriangles(face, mesh))
				{
					return null;
				}
			}
			CapInData capInData = new CapInData(planeNormal);
			Triangle triangle;
			// Each loop seeds a walk from a triangle not yet used, so every crossing triangle ends
			// up in exactly one walk.
			while ((triangle = NextUnprocessedTriangle()) != null)
			{
				List<Vector3d> list = new List<Vector3d>();
				SurfaceWalk surfaceWalk = new SurfaceWalk(triangle, this);
				surfaceWalk.polygonClosed = false;
				Vector3d nextPolygonCoord;
				while ((nextPolygonCoord = surfaceWalk.GetNextPolygonCoord()) != null)
				{
					list.Add(nextPolygonCoord);
				}
				if (!surfaceWalk.polygonClosed)
				{
					return null;
				}
				// Loops with fewer than three points enclose no area and are left out.
				if (list.Count > 2)
				{
					capInData.polygons.Add(list);
				}
			}
			return capInData;
		}

		/// <summary>
		/// Scans from the start on every call and marks the triangle it returns as used.
		/// </summary>
		private Triangle NextUnprocessedTriangle()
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
		/// Bounds are taken in mesh-local coordinates. Strips of two or fewer vertices are ignored
		/// here, as they are when collecting triangles.
		/// </summary>
		private BBox ComputeFaceBounds(TriStripFace face, PartMesh mesh)
		{
			BBox bBox = new BBox();
			Vector3d point = new Vector3d();
			for (int i = 0; i < face.StripData.Count; i++)
			{
				TriStrip triStrip = face.StripData[i];
				if (triStrip.vertexList.Count <= 2)
				{
					continue;
				}
				for (int j = 0; j < triStrip.vertexList.Count; j++)
				{
					int index = triStrip.vertexList[j];
					Coords3f coords3f = mesh.PositionList[mesh.Vertex2PositionMap[index]];
					point.Set(coords3f.x, coords3f.y, coords3f.z);
					bBox.Add(point);
				}
			}
			return bBox;
		}

		/// <summary>
		/// Returns false only when a directed edge key repeats, which means two triangles share the
		/// same edge in the same direction and neighbours can no longer be told apart.
		/// </summary>
		private bool CollectFaceTriangles(TriStripFace face, PartMesh mesh)
		{
			if (BoxStraddlesPlane(ComputeFaceBounds(face, mesh)))
			{
				for (int i = 0; i < face.StripData.Count; i++)
				{
					TriStrip triStrip = face.StripData[i];
					if (triStrip.vertexList.Count <= 2)
					{
						continue;
					}
					int slot0 = 0;
					int slot1 = 1;
					int slot2 = 2;
					// Three-slot ring holding the current strip triangle's vertices. The slot
					// indices rotate after each triangle so that only one new vertex is read per
					// step.
					int[] window = new int[3];
					window[slot0] = triStrip.vertexList[0];
					window[slot1] = triStrip.vertexList[1];
					bool evenTriangle = true;
					for (int j = 2; j < triStrip.vertexList.Count; j++)
					{
						window[slot2] = triStrip.vertexList[j];
						int firstSlot;
						int secondSlot;
						// Odd triangles swap their first two vertices to keep strip winding
						// consistent. For the strip a,b,c,d this gives (a,b,c) and then (c,b,d).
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
						Coords3f coords3f = mesh.PositionList[mesh.Vertex2PositionMap[vertex0]];
						Vector3d p0 = meshTransform.TransformPosition(new Vector3d(coords3f.x, coords3f.y, coords3f.z));
						// Moves vertices that lie almost on the plane off it, so no crossing falls
						// exactly on a vertex.
						p0 = NudgeOffPlane(p0, this);
						coords3f = mesh.PositionList[mesh.Vertex2PositionMap[vertex1]];
						Vector3d p1 = meshTransform.TransformPosition(new Vector3d(coords3f.x, coords3f.y, coords3f.z));
						p1 = NudgeOffPlane(p1, this);
						coords3f = mesh.PositionList[mesh.Vertex2PositionMap[vertex2]];
						Vector3d p2 = meshTransform.TransformPosition(new Vector3d(coords3f.x, coords3f.y, coords3f.z));
						p2 = NudgeOffPlane(p2, this);
						double d0 = PlaneDistance(p0);
						double d1 = PlaneDistance(p1);
						double d2 = PlaneDistance(p2);
						if (StraddlesPlane(d0, d1, d2))
						{
							int pos0 = mesh.Vertex2PositionMap[vertex0];
							int pos1 = mesh.Vertex2PositionMap[vertex1];
							int pos2 = mesh.Vertex2PositionMap[vertex2];
							// Triangles where two vertices map to the same position are degenerate
							// and are skipped.
							if (pos0 != pos1 && pos0 != pos2 && pos1 != pos2)
							{
								EdgeKey key = new EdgeKey(pos0, pos1);
								EdgeKey key2 = new EdgeKey(pos1, pos2);
								EdgeKey key3 = new EdgeKey(pos2, pos0);
								Edge edge = new Edge(key);
								Edge edge2 = new Edge(key2);
								Edge edge3 = new Edge(key3);
								if (edges.ContainsKey(key))
								{
									return false;
								}
								edges.Add(key, edge);
								if (edges.ContainsKey(key2))
								{
									return false;
								}
								edges.Add(key2, edge2);
								if (edges.ContainsKey(key3))
								{
									return false;
								}
								edges.Add(key3, edge3);
								// With no vertex left inside the tolerance band, a crossing
								// triangle has exactly two edges whose ends lie on opposite sides,
								// and these fill the two buffer slots.
								int count = 0;
								Intersection intersection = IntersectEdge(d0, d1, p0, p1, edge);
								if (intersection != null)
								{
									intersectionBuffer[count++] = intersection;
								}
								Intersection intersection2 = IntersectEdge(d1, d2, p1, p2, edge2);
								if (intersection2 != null)
								{
									intersectionBuffer[count++] = intersection2;
								}
								Intersection intersection3 = IntersectEdge(d2, d0, p2, p0, edge3);
								if (intersection3 != null)
								{
									intersectionBuffer[count++] = intersection3;
								}
								Triangle triangle = new Triangle(intersectionBuffer[0], intersectionBuffer[1], new Coords3f(p0), new Coords3f(p1), new Coords3f(p2), edge, edge2, edge3);
								triangles.Add(triangle);
							}
						}
						// Rotates the ring so that slot2 points at the oldest vertex, which the
						// next strip vertex then overwrites.
						slot0 = ((slot0 != 2) ? (slot0 + 1) : 0);
						slot1 = ((slot1 != 2) ? (slot1 + 1) : 0);
						slot2 = ((slot2 != 2) ? (slot2 + 1) : 0);
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Example, when cutNormal is the unit vector (A,B,C): a distance of 1e-6 gives an offset
		/// of 3e-6, moving the point to a distance of -2e-6. Points within the band always end up
		/// on the negative side.
		/// </summary>
		private static Vector3d NudgeOffPlane(Vector3d point, CapPartVersion2 tool)
		{
			Vector3d copy = new Vector3d(point);
			double distance = tool.PlaneDistance(point);
			if (Math.Abs(distance) < 2E-06)
			{
				double offset = distance + 2E-06;
				return copy.ScaleAndAdd(tool.cutNormal, -offset);
			}
			return point;
		}

		/// <summary>
		/// False only when all three values are beyond the same ±1e-6 tolerance.
		/// </summary>
		private bool StraddlesPlane(double d0, double d1, double d2)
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
		/// Transforms all eight corners because the transform can rotate the box. An empty box,
		/// meaning no usable strips, is treated as not crossing.
		/// </summary>
		private bool BoxStraddlesPlane(BBox box)
		{
			if (box.IsEmpty())
			{
				return false;
			}
			Vector3d min = box.Min;
			Vector3d max = box.Max;
			Vector3d corner0 = meshTransform.TransformPosition(new Vector3d(min.X, min.Y, min.Z));
			Vector3d corner1 = meshTransform.TransformPosition(new Vector3d(max.X, min.Y, min.Z));
			Vector3d corner2 = meshTransform.TransformPosition(new Vector3d(max.X, max.Y, min.Z));
			Vector3d corner3 = meshTransform.TransformPosition(new Vector3d(min.X, max.Y, min.Z));
			Vector3d corner4 = meshTransform.TransformPosition(new Vector3d(min.X, min.Y, max.Z));
			Vector3d corner5 = meshTransform.TransformPosition(new Vector3d(max.X, min.Y, max.Z));
			Vector3d corner6 = meshTransform.TransformPosition(new Vector3d(max.X, max.Y, max.Z));
			Vector3d corner7 = meshTransform.TransformPosition(new Vector3d(min.X, max.Y, max.Z));
			double d0 = PlaneDistance(corner0);
			double d1 = PlaneDistance(corner1);
			double d2 = PlaneDistance(corner2);
			double d3 = PlaneDistance(corner3);
			double d4 = PlaneDistance(corner4);
			double d5 = PlaneDistance(corner5);
			double d6 = PlaneDistance(corner6);
			double d7 = PlaneDistance(corner7);
			if (d0 > 1E-06 && d1 > 1E-06 && d2 > 1E-06 && d3 > 1E-06 && d4 > 1E-06 && d5 > 1E-06 && d6 > 1E-06 && d7 > 1E-06)
			{
				return false;
			}
			if (d0 < -1E-06 && d1 < -1E-06 && d2 < -1E-06 && d3 < -1E-06 && d4 < -1E-06 && d5 < -1E-06 && d6 < -1E-06 && d7 < -1E-06)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Creates a crossing only when one end is above +1e-6 and the other is below -1e-6. Ends
		/// inside the band count as neither.
		/// </summary>
		private Intersection IntersectEdge(double d0, double d1, Vector3d p0, Vector3d p1, Edge edge)
		{
			bool above = false;
			bool below = false;
			if (d0 > 1E-06)
			{
				above = true;
			}
			else if (d0 < -1E-06)
			{
				below = true;
			}
			if (d1 > 1E-06)
			{
				above = true;
			}
			else if (d1 < -1E-06)
			{
				below = true;
			}
			if (above && below)
			{
				return new Intersection(IntersectSegment(p0, p1), edge);
			}
			return null;
		}

		private Vector3d IntersectSegment(Vector3d start, Vector3d end)
		{
			double x = start.X;
			double y = start.Y;
			double z = start.Z;
			double x2 = end.X;
			double y2 = end.Y;
			double z2 = end.Z;
			double startValue = coefD + coefA * x + coefB * y + coefC * z;
			// The denominator simplifies to f(start) − f(end), so t = f(start)/(f(start) −
			// f(end)). For example, values 2 and -1 give t = 2/3.
			double t = startValue / (coefA * x - coefA * x2 + coefB * y - coefB * y2 + coefC * z - coefC * z2);
			double x3 = x + (x2 - x) * t;
			double y3 = y + (y2 - y) * t;
			double z3 = z + (z2 - z) * t;
			return new Vector3d(x3, y3, z3);
		}

		/// <summary>
		/// Signed plane value, which equals the true distance when (A,B,C) has unit length.
		/// </summary>
		private double PlaneDistance(Vector3d point)
		{
			return coefA * point.X + coefB * point.Y + coefC * point.Z + coefD;
		}
	}
}
