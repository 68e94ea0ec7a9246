using System;
using System.Collections.Generic;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Primitives
{
    /// <summary>
    /// Vertices, optional normals (normal k belongs to vertex k) and primitive groups indexing them.
    /// </summary>
    public class Primitives
    {
        private readonly List<Coords3f> m_vertices = new List<Coords3f>();
        private readonly List<Coords3f> m_normals = new List<Coords3f>();
        private readonly List<PrimitiveGroup> m_groups = new List<PrimitiveGroup>();

        /// <summary>What kind of object the primitives draw.</summary>
        public ObjectType ObjectType { get; set; }

        /// <summary>The number of vertices.</summary>
        public int VertexCount
        {
            get { return m_vertices.Count; }
        }

        /// <summary>The groups.</summary>
        public IReadOnlyList<PrimitiveGroup> PrimitiveGroups
        {
            get { return m_groups; }
        }

        /// <summary>Adds a vertex and returns its index.</summary>
        public int AddVertex(float x, float y, float z)
        {
            return AddVertex(new Coords3f(x, y, z));
        }

        /// <summary>Adds a vertex and returns its index.</summary>
        public int AddVertex(Coords3f vertex)
        {
            m_vertices.Add(vertex);
            return m_vertices.Count - 1;
        }

        /// <summary>Adds a normal and returns its index.</summary>
        public int AddNormal(Coords3f normal)
        {
            m_normals.Add(normal);
            return m_normals.Count - 1;
        }

        /// <summary>The vertex at an index.</summary>
        public PrimitiveCoord GetVertex(int index)
        {
            return new PrimitiveCoord(m_vertices[index]);
        }

        /// <summary>The normal at an index.</summary>
        public PrimitiveCoord GetNormal(int index)
        {
            return new PrimitiveCoord(m_normals[index]);
        }

        /// <summary>Adds a group.</summary>
        public void AddPrimitiveGroup(PrimitiveGroup group)
        {
            m_groups.Add(group);
        }

        /// <summary>Adds an index list to a group; the list itself is kept, so it can be filled later.</summary>
        public void AddVertexIndexList(PrimitiveGroup group, List<int> vertexIndices)
        {
            group.VertexIndexData.Add(vertexIndices);
        }

        /// <summary>
        /// Makes equal vertices one and equal normals one, drops unused ones and rewrites the lists:
        /// a Polygon list loses repeated points, a Triangle group becomes one triangle strip with the
        /// same triangles and windings, a TriangleList keeps three entries a triangle. With normals
        /// every entry becomes a pair: normal index, then vertex index.
        /// </summary>
        public void Compress()
        {
            bool withNormals = m_normals.Count > 0;
            var weldedVertices = new List<Coords3f>();
            var weldedNormals = new List<Coords3f>();
            int[] vertexMap = CoordsWelder.Weld(m_vertices, weldedVertices);
            int[] normalMap = CoordsWelder.Weld(m_normals, weldedNormals);

            var entryLists = new List<List<Entry>>();
            foreach (var group in m_groups)
            {
                var lists = new List<List<Entry>>();
                foreach (var list in group.VertexIndexData)
                {
                    var entries = new List<Entry>(list.Count);
                    foreach (var k in list)
                    {
                        entries.Add(new Entry(withNormals ? normalMap[k] : -1, vertexMap[k]));
                    }
                    lists.Add(entries);
                }
                if (group.Type == PrimitiveType.Polygon)
                {
                    lists.ForEach(DropRepeatedPoints);
                }
                else if (group.Type == PrimitiveType.Triangle && lists.Count > 0)
                {
                    lists = new List<List<Entry>> { ToStrip(lists) };
                    group.VertexIndexData.RemoveRange(1, group.VertexIndexData.Count - 1);
                }
                entryLists.AddRange(lists);
            }

            // Survivors are renumbered in the order of their first use, so unused ones go.
            var newVertex = new Dictionary<int, int>();
            var newNormal = new Dictionary<int, int>();
            m_vertices.Clear();
            m_normals.Clear();
            int listIndex = 0;
            foreach (var group in m_groups)
            {
                foreach (var list in group.VertexIndexData)
                {
                    list.Clear();
                    foreach (var entry in entryLists[listIndex])
                    {
                        if (withNormals)
                        {
                            list.Add(Renumber(newNormal, entry.Normal, weldedNormals, m_normals));
                        }
                        list.Add(Renumber(newVertex, entry.Vertex, weldedVertices, m_vertices));
                    }
                    listIndex++;
                }
            }
        }

        private static int Renumber(Dictionary<int, int> renumbered, int index, List<Coords3f> welded, List<Coords3f> survivors)
        {
            if (!renumbered.TryGetValue(index, out int newIndex))
            {
                newIndex = survivors.Count;
                survivors.Add(welded[index]);
                renumbered.Add(index, newIndex);
            }
            return newIndex;
        }

        /// <summary>Drops a point equal to the one before it, and last points equal to the first.</summary>
        private static void DropRepeatedPoints(List<Entry> polygon)
        {
            for (int i = polygon.Count - 1; i > 0; i--)
            {
                if (polygon[i].Vertex == polygon[i - 1].Vertex)
                {
                    polygon.RemoveAt(i);
                }
            }
            while (polygon.Count > 1 && polygon[polygon.Count - 1].Vertex == polygon[0].Vertex)
            {
                polygon.RemoveAt(polygon.Count - 1);
            }
        }

        /// <summary>
        /// Chains the triangles (three entries each) into one strip. A triangle sharing the strip's
        /// last edge in the strip's winding adds one entry; any other is joined by repeated entries
        /// (zero-area triangles), placed so the triangle lands with its own winding.
        /// </summary>
        private static List<Entry> ToStrip(List<List<Entry>> triangleLists)
        {
            var strip = new List<Entry>();
            foreach (var list in triangleLists)
            {
                for (int t = 0; t + 2 < list.Count; t += 3)
                {
                    Entry a = list[t], b = list[t + 1], c = list[t + 2];
                    if (strip.Count == 0)
                    {
                        strip.AddRange(new[] { a, b, c });
                        continue;
                    }
                    // Triangle k = Count - 2 would be (s[k], s[k+1], next), swapped on odd k.
                    int k = strip.Count - 2;
                    Entry first = k % 2 == 0 ? strip[k] : strip[k + 1];
                    Entry second = k % 2 == 0 ? strip[k + 1] : strip[k];
                    Entry[] rotation = { a, b, c, a, b };
                    int shared = -1;
                    for (int r = 0; r < 3 && shared < 0; r++)
                    {
                        if (rotation[r].Equals(first) && rotation[r + 1].Equals(second))
                        {
                            shared = r;
                        }
                    }
                    if (shared >= 0)
                    {
                        strip.Add(rotation[shared + 2]);
                        continue;
                    }
                    // The triangle starts at index Count + 2; on an odd start its first two are swapped.
                    Entry last = strip[strip.Count - 1];
                    bool odd = strip.Count % 2 == 1;
                    Entry x = odd ? b : a;
                    Entry y = odd ? a : b;
                    strip.AddRange(new[] { last, x, x, y, c });
                }
            }
            return strip;
        }

        /// <summary>A list entry: welded normal index (-1 without normals) and welded vertex index.</summary>
        private struct Entry : IEquatable<Entry>
        {
            public readonly int Normal;
            public readonly int Vertex;

            public Entry(int normal, int vertex)
            {
                Normal = normal;
                Vertex = vertex;
            }

            public bool Equals(Entry other)
            {
                return Normal == other.Normal && Vertex == other.Vertex;
            }
        }
    }
}
