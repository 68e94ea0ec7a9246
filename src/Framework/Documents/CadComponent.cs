using System.Collections.Generic;
using System.Linq;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// What parts and assemblies share: id, names and their occurrences in the product.
    /// </summary>
    public abstract class CadComponent : ICadComponent
    {
        internal CadComponent(CadProduct product, int id)
        {
            Product = product;
            Id = id;
        }

        public int Id { get; }

        public string Name { get; set; } = string.Empty;

        public string PublishedName { get; set; } = string.Empty;

        /// <summary>The occurrences whose instance references this component.</summary>
        public IEnumerable<ICadOccurrence> Occurrences
        {
            get { return Product.Occurrences.Where(o => o.Instance != null && o.Instance.ReferencedEntity == this).ToList(); }
        }

        internal CadProduct Product { get; }
    }
}
