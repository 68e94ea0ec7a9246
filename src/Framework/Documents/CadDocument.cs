using System;
using Selmevex.Core.Framework.Utility.CustomEventArgs;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A CAD document with one product, which starts with an empty root assembly.
    /// </summary>
    public class CadDocument : ICadDocument
    {
        private readonly CadProduct m_product;

        /// <summary>Creates a document with an empty product.</summary>
        public CadDocument()
        {
            m_product = new CadProduct(this);
        }

        /// <summary>A plain document is its own original.</summary>
        public ICadDocument OriginalCadDocument
        {
            get { return this; }
        }

        /// <summary>Raised when an entity of this document notifies a change.</summary>
        public event EventHandler<DocUpdateArgs> DocumentModified;

        public ICadProduct GetProduct()
        {
            return m_product;
        }

        internal void RaiseDocumentModified(DocUpdateArgs args)
        {
            DocumentModified?.Invoke(this, args);
        }
    }
}
