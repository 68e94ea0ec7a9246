using System.Collections.Generic;
using Selmevex.Core.Framework.Utility.CustomEventArgs;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// What all occurrences share. Occurrences are made by ICadProduct.RebuildOccurrenceTree.
    /// </summary>
    public abstract class CadOccurrence : ICadOccurrence
    {
        internal CadOccurrence(CadProduct product, int id, ICadInstance instance, ICadOccurrence parent)
        {
            Product = product;
            Id = id;
            Instance = instance;
            Parent = parent;
        }

        /// <summary>The id, unique in the product and kept across rebuilds while the path stays.</summary>
        public int Id { get; }

        /// <summary>The instance this occurrence uses.</summary>
        public ICadInstance Instance { get; }

        public ICadOccurrence Parent { get; }

        internal CadProduct Product { get; }

        public Matrix4x4 GetFullyResolvedTransform()
        {
            return GetFullyResolvedTransformForView(null);
        }

        public Matrix4x4 GetFullyResolvedTransformForView(IEvaluatedNamedView evaluatedView)
        {
            var local = evaluatedView?.GetPlacement(this) ?? Instance?.Transform ?? new Matrix4x4();
            return Parent == null ? local : Parent.GetFullyResolvedTransformForView(evaluatedView).Multiply(local);
        }

        public void NotifyObservers(int? ownerId, DocUpdateType updateType)
        {
            Product.Document.RaiseDocumentModified(new DocUpdateArgs(updateType, ownerId, new List<int> { Id }));
        }
    }
}
