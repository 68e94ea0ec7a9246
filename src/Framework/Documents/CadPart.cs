using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility.Loader;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A part of a product. Create it with ICadProduct.CreateCadPart.
    /// </summary>
    public class CadPart : CadComponent, ICadPart
    {
        private readonly List<ICadBody> m_bodies = new List<ICadBody>();
        private PartMesh m_mesh;
        private ICadSharableMeshData m_sharableMesh;

        internal CadPart(CadProduct product, int id)
            : base(product, id)
        {
        }

        public int ActionId { get; set; }

        /// <summary>The colour of faces without their own (light grey at first).</summary>
        public Color4f DefaultColor { get; set; } = new Color4f(0.75f, 0.75f, 0.75f);

        public bool IsPartActuallyABody { get; set; }

        /// <summary>The bounding box; SetMesh sets it to the mesh's box.</summary>
        public BBox BBox { get; } = new BBox();

        public uint Pid { get; private set; }

        /// <summary>The signature of the mesh geometry, null until built.</summary>
        public long? VizSignature { get; private set; }

        public IReadOnlyList<ICadBody> Bodies
        {
            get { return m_bodies; }
        }

        /// <summary>The colour most faces carry; faces without one count as the default colour.</summary>
        public Color4f DominantColor
        {
            get
            {
                if (m_mesh == null || m_mesh.FaceCount == 0)
                {
                    return DefaultColor;
                }
                var best = m_mesh.TriStripFaceList
                    .Select(f => f.HasColorAttribute && f.Color != null ? f.Color : DefaultColor)
                    .GroupBy(c => new { c.R, c.G, c.B })
                    .OrderByDescending(g => g.Count())
                    .First();
                return best.First();
            }
        }

        /// <summary>Adds a body.</summary>
        public void AddBody(ICadBody body)
        {
            m_bodies.Add(body);
        }

        public PartMesh GetMesh()
        {
            return m_mesh;
        }

        public ICadSharableMeshData GetSharableMesh()
        {
            return m_sharableMesh;
        }

        /// <summary>Sets the mesh made under a key, the part's id and whether the mesh is shared; the box follows the mesh.</summary>
        public void SetMesh(string processKey, PartMesh mesh, MeshControls controls, uint pid, bool sharable)
        {
            m_mesh = mesh;
            m_sharableMesh = sharable && mesh != null ? new CadSharableMeshData(mesh) : null;
            Pid = pid;
            VizSignature = null;
            BBox.Set(mesh?.GetBBox());
        }

        /// <summary>Hashes positions, strips and colours of the faces; face ids are left as they are.</summary>
        public void BuildVizSignaturesLeaveFacePids()
        {
            if (m_mesh == null)
            {
                VizSignature = null;
                return;
            }
            unchecked
            {
                long hash = (long)14695981039346656037UL;
                foreach (var face in m_mesh.TriStripFaceList)
                {
                    if (face.HasColorAttribute && face.Color != null)
                    {
                        hash = Mix(hash, face.Color.R.GetHashCode() ^ face.Color.G.GetHashCode() * 31 ^ face.Color.B.GetHashCode() * 961);
                    }
                    foreach (var strip in face.StripData)
                    {
                        foreach (var vertex in strip.vertexList)
                        {
                            var p = m_mesh.PositionList[m_mesh.Vertex2PositionMap[vertex]];
                            hash = Mix(hash, p.x.GetHashCode());
                            hash = Mix(hash, p.y.GetHashCode());
                            hash = Mix(hash, p.z.GetHashCode());
                        }
                        hash = Mix(hash, -1);
                    }
                }
                VizSignature = hash;
            }
        }

        private static long Mix(long hash, int value)
        {
            return unchecked((hash ^ value) * 1099511628211L);
        }
    }
}
