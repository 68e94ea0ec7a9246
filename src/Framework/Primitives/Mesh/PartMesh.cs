using System;
using System.Collections.Generic;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Primitives.Mesh
{
    /// <summary>
    /// A part's tessellation: faces of triangle strips over vertices, where a vertex names one
    /// position and one normal.
    /// </summary>
    public class PartMesh
    {
        private readonly List<TriStripFace> m_faces = new List<TriStripFace>();

        /// <summary>Where the mesh comes from.</summary>
        public PartMeshType PartMeshType { get; set; }

        /// <summary>The faces.</summary>
        public IReadOnlyList<TriStripFace> TriStripFaceList
        {
            get { return m_faces; }
        }

        /// <summary>The number of faces.</summary>
        public int FaceCount
        {
            get { return m_faces.Count; }
        }

        /// <summary>The positions.</summary>
        public List<Coords3f> PositionList { get; } = new List<Coords3f>();

        /// <summary>The normals.</summary>
        public List<Coords3f> NormalList { get; } = new List<Coords3f>();

        /// <summary>The position index of each vertex.</summary>
        public List<int> Vertex2PositionMap { get; } = new List<int>();

        /// <summary>The normal index of each vertex.</summary>
        public List<int> Vertex2NormalMap { get; } = new List<int>();

        /// <summary>The face at an index.</summary>
        public TriStripFace GetFace(int index)
        {
            return m_faces[index];
        }

        /// <summary>Adds a face.</summary>
        public void AddFace(TriStripFace face)
        {
            m_faces.Add(face);
        }

        /// <summary>The box around all positions.</summary>
        public BBox GetBBox()
        {
            var box = new BBox();
            foreach (var p in PositionList)
            {
                box.Add(new Vector3d(p.x, p.y, p.z));
            }
            return box;
        }

        /// <summary>The largest face id (0 without faces).</summary>
        public uint GetLargestFaceId()
        {
            int largest = 0;
            foreach (var face in m_faces)
            {
                largest = Math.Max(largest, face.FacePid);
            }
            return (uint)largest;
        }

        /// <summary>Adds copies of the other mesh's faces, with its positions, normals and vertices, indices shifted.</summary>
        public void Append(PartMesh other)
        {
            int vertexOffset = Vertex2PositionMap.Count;
            int positionOffset = PositionList.Count;
            int normalOffset = NormalList.Count;
            PositionList.AddRange(other.PositionList);
            NormalList.AddRange(other.NormalList);
            foreach (var index in other.Vertex2PositionMap)
            {
                Vertex2PositionMap.Add(index + positionOffset);
            }
            foreach (var index in other.Vertex2NormalMap)
            {
                Vertex2NormalMap.Add(index + normalOffset);
            }
            foreach (var face in other.m_faces)
            {
                var copy = new TriStripFace { HasColorAttribute = face.HasColorAttribute, Color = face.Color, FacePid = face.FacePid };
                foreach (var strip in face.StripData)
                {
                    var stripCopy = new TriStrip();
                    foreach (var vertex in strip.vertexList)
                    {
                        stripCopy.vertexList.Add(vertex + vertexOffset);
                    }
                    copy.StripData.Add(stripCopy);
                }
                m_faces.Add(copy);
            }
        }

        /// <summary>Makes equal positions one and equal normals one; the maps point at the survivors.</summary>
        public void Compress()
        {
            Weld(PositionList, Vertex2PositionMap);
            Weld(NormalList, Vertex2NormalMap);
        }

        private static void Weld(List<Coords3f> coords, List<int> vertexMap)
        {
            var survivors = new List<Coords3f>();
            var map = CoordsWelder.Weld(coords, survivors);
            coords.Clear();
            coords.AddRange(survivors);
            for (int i = 0; i < vertexMap.Count; i++)
            {
                vertexMap[i] = map[vertexMap[i]];
            }
        }
    }
}
