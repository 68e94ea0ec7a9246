using System.Collections.Generic;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Toolkits;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A saved view: its camera, what it shows and how, its clipping planes and placements.
    /// </summary>
    public interface INamedView : IDynamicObject, ICameraSettings
    {
        /// <summary>The id of the view, unique in the product.</summary>
        int ViewId { get; }

        /// <summary>The name shown to users.</summary>
        string PublishedName { get; set; }

        /// <summary>The document of the view.</summary>
        ICadDocument OwnerCadDoc { get; }

        /// <summary>The component the view belongs to (null: the root).</summary>
        ICadComponent OwnerComponent { get; set; }

        /// <summary>The render mode.</summary>
        RenderMode RenderMode { get; set; }

        /// <summary>The clipping planes; the side a normal points to is cut away.</summary>
        List<Plane3d> ClippingPlanes { get; }

        /// <summary>The number of clipping planes.</summary>
        int ClippingPlaneCount { get; }

        /// <summary>The box clipping state, or null.</summary>
        ClippingPlaneInfo ClippingPlaneInfo { get; set; }

        /// <summary>The fingerprints of what the view shows.</summary>
        IReadOnlyList<IFingerprint> EntitiesToShow { get; }

        /// <summary>The queries of what the view shows.</summary>
        List<EntityQuery> Queries { get; }

        /// <summary>Where the view puts occurrences, by fingerprint.</summary>
        Dictionary<IFingerprint, OccurrencePlacement> Placement { get; }

        /// <summary>The colours the view gives, by fingerprint.</summary>
        Dictionary<IFingerprint, Color4f> ColorOverrides { get; }

        /// <summary>The opacities the view gives, by fingerprint.</summary>
        Dictionary<IFingerprint, float> OpacityOverrides { get; }

        /// <summary>The section cap geometry of the view.</summary>
        IReadOnlyList<ICadSupplementalGeometry> SectionCapGeometry { get; }

        /// <summary>Removes all clipping planes.</summary>
        void ClearClippingPlanes();

        /// <summary>Shows what a fingerprint names.</summary>
        void AddEntityToShow(IFingerprint fingerprint);

        /// <summary>Stops showing what a fingerprint names; false when it was not shown.</summary>
        bool RemoveEntityToShow(IFingerprint fingerprint);

        /// <summary>Adds section cap geometry.</summary>
        void AddSectionCapGeometry(ICadSupplementalGeometry geometry);

        /// <summary>Removes all section cap geometry.</summary>
        void ClearSectionCapGeometry();

        /// <summary>A copy whose camera and planes are moved by the occurrence's transform (null: unmoved).</summary>
        INamedView TransformWithRespectToOwnerOccurrence(ICadOccurrence ownerOccurrence, ICadProduct product);
    }
}
