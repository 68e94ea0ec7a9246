using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility.Loader;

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
    /// A shared mesh with its process key and controls.
    /// </summary>
    public class CadSharableMeshData : ICadSharableMeshData
    {
        private readonly PartMesh m_mesh;

        /// <summary>Creates shared mesh data.</summary>
        public CadSharableMeshData(string processKey, PartMesh mesh, MeshControls controls)
        {
            ProcessKey = processKey;
            m_mesh = mesh;
            Controls = controls;
        }

        /// <summary>The key the mesh was made under.</summary>
        public string ProcessKey { get; }

        /// <summary>The controls the mesh was made with.</summary>
        public MeshControls Controls { get; }

        public PartMesh GetMesh()
        {
            return m_mesh;
        }
    }
}
