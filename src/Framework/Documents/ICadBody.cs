using Selmevex.Core.Framework.Primitives.Mesh;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A body of a part, with its own mesh.
    /// </summary>
    public interface ICadBody : ICadEntity
    {
        /// <summary>The body mesh (null without one).</summary>
        PartMesh GetMesh();
    }

    /// <summary>
    /// A body of a part. Create it with ICadProduct.CreateCadBody and add it with ICadPart.AddBody.
    /// </summary>
    public class CadBody : ICadBody
    {
        private PartMesh m_mesh;

        internal CadBody(int id)
        {
            Id = id;
        }

        public int Id { get; }

        public PartMesh GetMesh()
        {
            return m_mesh;
        }

        /// <summary>Sets the body mesh.</summary>
        public void SetMesh(PartMesh mesh)
        {
            m_mesh = mesh;
        }
    }
}
