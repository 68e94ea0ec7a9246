using System.Collections.Generic;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// An entity of a product; its id is unique in the product.
    /// </summary>
    public interface ICadEntity
    {
        /// <summary>The id, unique in the product.</summary>
        int Id { get; }
    }

    /// <summary>
    /// A part or an assembly: what an instance references.
    /// </summary>
    public interface ICadComponent : ICadEntity
    {
        /// <summary>The internal name.</summary>
        string Name { get; set; }

        /// <summary>The name shown to users.</summary>
        string PublishedName { get; set; }

        /// <summary>The occurrences of the component in the current occurrence tree.</summary>
        IEnumerable<ICadOccurrence> Occurrences { get; }
    }
}
