using System.Collections.Generic;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// An assembly of a product. Create it with ICadProduct.CreateCadAssembly (the root exists from the start).
    /// </summary>
    public class CadAssembly : CadComponent, ICadAssembly
    {
        private readonly List<ICadInstance> m_instances = new List<ICadInstance>();

        internal CadAssembly(CadProduct product, int id)
            : base(product, id)
        {
        }

        public IReadOnlyList<ICadInstance> Instances
        {
            get { return m_instances; }
        }

        /// <summary>Adds an instance.</summary>
        public void AddInstance(ICadInstance instance)
        {
            m_instances.Add(instance);
        }

        /// <summary>Removes an instance; false when it was not in the assembly.</summary>
        public bool RemoveInstance(ICadInstance instance)
        {
            return m_instances.Remove(instance);
        }

        /// <summary>Makes a new supplemental geometry with an id of the product; the view it is added to keeps it.</summary>
        public ICadSupplementalGeometry CreateCadGeometry(ICadEntity parent, SupplementalGeometryType type)
        {
            return new CadSupplementalGeometry(Product.NewId());
        }
    }
}
