using System;
using Selmevex.Core.Framework.Utility.CustomEventArgs;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A document the application holds.
    /// </summary>
    public interface IDocument
    {
    }

    /// <summary>
    /// A CAD document: a product with its entities and views.
    /// </summary>
    public interface ICadDocument : IDocument
    {
        /// <summary>The document views are looked up in again; a plain document is its own.</summary>
        ICadDocument OriginalCadDocument { get; }

        /// <summary>Raised, with this document as sender, when an entity of it notifies a change.</summary>
        event EventHandler<DocUpdateArgs> DocumentModified;

        /// <summary>The product of the document.</summary>
        ICadProduct GetProduct();
    }
}
