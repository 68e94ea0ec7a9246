using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A placed use of a part or an assembly inside an assembly.
    /// </summary>
    public interface ICadInstance : ICadEntity
    {
        /// <summary>The internal name.</summary>
        string Name { get; set; }

        /// <summary>The name shown to users.</summary>
        string PublishedName { get; set; }

        /// <summary>The action id.</summary>
        int ActionId { get; set; }

        /// <summary>The referenced part or assembly.</summary>
        ICadComponent ReferencedEntity { get; set; }

        /// <summary>The referenced part, or null.</summary>
        ICadPart ReferencedPart { get; }

        /// <summary>The referenced assembly, or null.</summary>
        ICadAssembly ReferencedAssembly { get; }

        /// <summary>The transform from the referenced component into the owning assembly.</summary>
        Matrix4x4 Transform { get; }

        /// <summary>Sets the transform (null: identity).</summary>
        void SetTransform(Matrix4x4 transform);
    }

    /// <summary>
    /// An instance. Create it with ICadProduct.CreateCadInstance and add it with ICadAssembly.AddInstance.
    /// </summary>
    public class CadInstance : ICadInstance
    {
        internal CadInstance(int id)
        {
            Id = id;
        }

        public int Id { get; }

        public string Name { get; set; } = string.Empty;

        public string PublishedName { get; set; } = string.Empty;

        public int ActionId { get; set; }

        public ICadComponent ReferencedEntity { get; set; }

        public ICadPart ReferencedPart
        {
            get { return ReferencedEntity as ICadPart; }
        }

        public ICadAssembly ReferencedAssembly
        {
            get { return ReferencedEntity as ICadAssembly; }
        }

        /// <summary>The transform (identity at first).</summary>
        public Matrix4x4 Transform { get; private set; } = new Matrix4x4();

        public void SetTransform(Matrix4x4 transform)
        {
            Transform = transform ?? new Matrix4x4();
        }
    }
}
