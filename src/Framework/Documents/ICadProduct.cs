using System;
using System.Collections.Generic;
using Selmevex.Core.Framework.Documents.Animation;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Utility.CustomEventArgs;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// The product of a CAD document: its components, instances, occurrence tree, views,
    /// GD&amp;T annotations and animations. Ids of all its entities come from one counter.
    /// </summary>
    public interface ICadProduct
    {
        /// <summary>The views.</summary>
        List<INamedView> Views { get; }

        /// <summary>The views not nested in another (this model nests none: all views).</summary>
        IEnumerable<INamedView> TopLevelViews { get; }

        /// <summary>All occurrences, in tree order from the root.</summary>
        IReadOnlyList<ICadOccurrence> Occurrences { get; }

        /// <summary>The root occurrence; its instance references the root assembly.</summary>
        ICadOccurrence RootOccurrence { get; }

        /// <summary>The root assembly.</summary>
        ICadAssembly RootAssembly { get; }

        /// <summary>The component exported as the root (the root assembly).</summary>
        ICadComponent RootComponentForExport { get; }

        /// <summary>The GD&amp;T annotations.</summary>
        List<GdtAnnotation> GdtAnnotations { get; }

        /// <summary>Raised, with the document as sender, for each occurrence RebuildOccurrenceTree adds.</summary>
        event EventHandler<EntityIdEventArgs> OccurrenceAdded;

        /// <summary>Raised, with the document as sender, for each occurrence RebuildOccurrenceTree drops.</summary>
        event EventHandler<RemoveOccurrenceEventArgs> OccurrenceRemoved;

        /// <summary>The part or assembly with an id, or null.</summary>
        ICadComponent ComponentById(int id);

        /// <summary>The assembly with an id, or null.</summary>
        ICadAssembly AssemblyById(int id);

        /// <summary>The instance with an id, or null.</summary>
        ICadInstance InstanceById(int id);

        /// <summary>The occurrence at a path of ids from the root (root assembly id, then instance ids), or null.</summary>
        ICadOccurrence OccurrenceByBreadcrumb(List<int> path);

        /// <summary>The first occurrence a fingerprint names, or null.</summary>
        ICadOccurrence FindOccurrenceByFingerprint(IFingerprint fingerprint);

        /// <summary>The view with an id, or null.</summary>
        INamedView GetViewById(int viewId);

        /// <summary>The original view of the animation frame with a view id, or null.</summary>
        INamedView GetOriginalAnimationFrameById(int viewId);

        /// <summary>Stores an animation (replacing one with the same id).</summary>
        void AddAnimation(IEvaluatedAnimationSequence sequence);

        /// <summary>The frames of an animation, or null.</summary>
        IReadOnlyList<IEvaluatedAnimationFrame> GetAnimation(AnimationSequenceId sequenceId);

        /// <summary>The frame of an animation whose original view has an id, or null.</summary>
        IEvaluatedAnimationFrame GetAnimationFrameById(AnimationSequenceId sequenceId, int viewId);

        /// <summary>Makes a new part.</summary>
        ICadPart CreateCadPart();

        /// <summary>Makes a new assembly.</summary>
        ICadAssembly CreateCadAssembly();

        /// <summary>Makes a new instance (identity transform, no referenced entity).</summary>
        ICadInstance CreateCadInstance();

        /// <summary>Makes a new body.</summary>
        ICadBody CreateCadBody();

        /// <summary>
        /// Rebuilds the occurrences from the root assembly down. An occurrence keeps its object and
        /// id while its path stays; OccurrenceRemoved and OccurrenceAdded are raised for the others.
        /// </summary>
        void RebuildOccurrenceTree();

        /// <summary>Resolves a view against the occurrence tree; the cache may be shared between views (or null).</summary>
        IEvaluatedNamedView GenerateEvaluatedNamedView(INamedView view, Dictionary<int, ICadOccurrence[]> cache);
    }
}
