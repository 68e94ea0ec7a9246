using System.Collections.Generic;
using Selmevex.Core.Framework.Documents.Proxies;
using Selmevex.Core.Framework.Utility.CustomEventArgs;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A node of the occurrence tree: one use of a component along a path of instances from the root.
    /// </summary>
    public interface ICadOccurrence : ICadEntity
    {
        /// <summary>The instance this occurrence uses (the root's references the root assembly; null for bodies).</summary>
        ICadInstance Instance { get; }

        /// <summary>The parent occurrence (null for the root).</summary>
        ICadOccurrence Parent { get; }

        /// <summary>The product of the instance transforms from the root down to this occurrence.</summary>
        Matrix4x4 GetFullyResolvedTransform();

        /// <summary>As GetFullyResolvedTransform, with the view's placement wherever it has one.</summary>
        Matrix4x4 GetFullyResolvedTransformForView(IEvaluatedNamedView evaluatedView);
    }

    /// <summary>
    /// An occurrence of a part.
    /// </summary>
    public interface ICadPartOccurrence : ICadOccurrence
    {
        /// <summary>The part.</summary>
        ICadPart ReferencedPart { get; }

        /// <summary>The occurrences of the part's bodies.</summary>
        IReadOnlyList<ICadBodyOccurrence> BodyNodes { get; }

        /// <summary>The action id of the instance.</summary>
        int ActionId { get; }

        /// <summary>True when the occurrence is deleted.</summary>
        bool IsDeleted { get; set; }

        /// <summary>True while the occurrence flashes in the view.</summary>
        bool ViewFlashing { get; set; }

        /// <summary>The colour a view gives the occurrence, or null.</summary>
        Color4f ViewOverrideColor { get; set; }

        /// <summary>The opacity a view gives the occurrence, or null.</summary>
        float? QueryViewOverrideOpacity { get; set; }

        /// <summary>The colour the occurrence is given, or null.</summary>
        Color4f OverrideColor { get; set; }

        /// <summary>The transform of the occurrence's instance.</summary>
        Matrix4x4 InstanceTransform { get; }

        /// <summary>Raises the document's DocumentModified for this occurrence.</summary>
        void NotifyObservers(int? ownerId, DocUpdateType updateType);
    }
}
