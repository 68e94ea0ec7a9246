using Selmevex.Core.Framework.Primitives.Mesh;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A mesh that parts can share, kept under the key it was made with.
    /// </summary>
    public interface ICadSharableMeshData
    {
        /// <summary>The mesh.</summary>
        PartMesh GetMesh();
    }

    /// <summary>
    /// A shared mesh.
    /// </summary>
    public class CadSharableMeshData : ICadSharableMeshData
    {
        private readonly PartMesh m_mesh;

        /// <summary>Creates shared mesh data.</summary>
        public CadSharableMeshData(PartMesh mesh)
        {
            m_mesh = mesh;
        }

        public PartMesh GetMesh()
        {
            return m_mesh;
        }
    }
}
