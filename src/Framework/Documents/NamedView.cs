/*
 * Holds one saved view: its camera, clipping planes, what it shows (fingerprints and queries),
 * per-fingerprint placement, colour and opacity overrides, and section cap geometry. The public
 * constructor takes a fresh id from the document's product, while the private one keeps an
 * existing id so copies share it. TransformWithRespectToOwnerOccurrence first duplicates all state
 * into a new view, then, when an occurrence is given, maps the camera and planes through that
 * occurrence's fully resolved transform.
 */
using System.Collections.Generic;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Toolkits;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A saved view of a document. Create it with new NamedView(document) and add it to ICadProduct.Views.
    /// </summary>
    public class NamedView : INamedView
    {
        /// <summary>
        /// Exposed only read-only through EntitiesToShow, so all changes go through AddEntityToShow
        /// and RemoveEntityToShow.
        /// </summary>
        private readonly List<IFingerprint> m_entitiesToShow = new List<IFingerprint>();
        private readonly List<ICadSupplementalGeometry> m_sectionCapGeometry = new List<ICadSupplementalGeometry>();

        /// <summary>Creates a view of a document; its id comes from the document's product.</summary>
        public NamedView(ICadDocument document)
            : this(document, NewViewId(document))
        {
        }

        /// <summary>
        /// Used by the copy in TransformWithRespectToOwnerOccurrence, so the copy reports the same
        /// ViewId as this view.
        /// </summary>
        private NamedView(ICadDocument document, int viewId)
        {
            OwnerCadDoc = document;
            ViewId = viewId;
        }

        public int ViewId { get; }

        public string PublishedName { get; set; } = string.Empty;

        public ICadDocument OwnerCadDoc { get; }

        public ICadComponent OwnerComponent { get; set; }

        public RenderMode RenderMode { get; set; } = RenderMode.NotSet;

        /// <summary>
        /// With the defaults of Target and Up, the camera starts at (0,0,1), looks at the origin
        /// and has +Y up.
        /// </summary>
        public Vector3d Eye { get; set; } = new Vector3d(0, 0, 1);

        public Vector3d Target { get; set; } = new Vector3d();

        public Vector3d Up { get; set; } = new Vector3d(0, 1, 0);

        public EViewProjectionMode Projection { get; set; } = EViewProjectionMode.Perspective;

        public List<Plane3d> ClippingPlanes { get; } = new List<Plane3d>();

        public int ClippingPlaneCount
        {
            // Read from the list each time, so adding to ClippingPlanes directly is reflected here
            // at once.
            get { return ClippingPlanes.Count; }
        }

        public ClippingPlaneInfo ClippingPlaneInfo { get; set; }

        public IReadOnlyList<IFingerprint> EntitiesToShow
        {
            get { return m_entitiesToShow; }
        }

        public List<EntityQuery> Queries { get; } = new List<EntityQuery>();

        public Dictionary<IFingerprint, OccurrencePlacement> Placement { get; } = new Dictionary<IFingerprint, OccurrencePlacement>();

        public Dictionary<IFingerprint, Color4f> ColorOverrides { get; } = new Dictionary<IFingerprint, Color4f>();

        public Dictionary<IFingerprint, float> OpacityOverrides { get; } = new Dictionary<IFingerprint, float>();

        public IReadOnlyList<ICadSupplementalGeometry> SectionCapGeometry
        {
            get { return m_sectionCapGeometry; }
        }

        public void ClearClippingPlanes()
        {
            ClippingPlanes.Clear();
        }

        public void AddEntityToShow(IFingerprint fingerprint)
        {
            // Duplicates are not checked, so a fingerprint added twice needs two
            // RemoveEntityToShow calls to disappear.
            m_entitiesToShow.Add(fingerprint);
        }

        /// <summary>Stops showing what a fingerprint names (the first equal one); false when it was not shown.</summary>
        public bool RemoveEntityToShow(IFingerprint fingerprint)
        {
            return m_entitiesToShow.Remove(fingerprint);
        }

        public void AddSectionCapGeometry(ICadSupplementalGeometry geometry)
        {
            m_sectionCapGeometry.Add(geometry);
        }

        public void ClearSectionCapGeometry()
        {
            m_sectionCapGeometry.Clear();
        }

        /// <summary>
        /// A copy (same id) whose eye, target, up and planes are moved by the fully resolved
        /// transform of the occurrence; null leaves them unmoved. The product is not used by this model.
        /// </summary>
        public INamedView TransformWithRespectToOwnerOccurrence(ICadOccurrence ownerOccurrence, ICadProduct product)
        {
            // The lists and dictionaries of the copy are new containers, but they hold the same
            // fingerprints, queries, geometry and OccurrencePlacement objects as this view.
            var copy = new NamedView(OwnerCadDoc, ViewId)
            {
                PublishedName = PublishedName,
                OwnerComponent = OwnerComponent,
                RenderMode = RenderMode,
                Eye = new Vector3d(Eye),
                Target = new Vector3d(Target),
                Up = new Vector3d(Up),
                Projection = Projection,
                ClippingPlaneInfo = CopyInfo(ClippingPlaneInfo)
            };
            foreach (var plane in ClippingPlanes)
            {
                copy.ClippingPlanes.Add(new Plane3d(plane.PointOnPlane, plane.NormalVector));
            }
            copy.m_entitiesToShow.AddRange(m_entitiesToShow);
            copy.Queries.AddRange(Queries);
            copy.m_sectionCapGeometry.AddRange(m_sectionCapGeometry);
            // Add cannot fail here: the copy's dictionaries start empty and the source keys are
            // already unique.
            foreach (var item in Placement)
            {
                copy.Placement.Add(item.Key, item.Value);
            }
            foreach (var item in ColorOverrides)
            {
                copy.ColorOverrides.Add(item.Key, item.Value);
            }
            foreach (var item in OpacityOverrides)
            {
                copy.OpacityOverrides.Add(item.Key, item.Value);
            }

            // With no occurrence the copy keeps this view's camera and planes unchanged.
            if (ownerOccurrence == null)
            {
                return copy;
            }
            var m = ownerOccurrence.GetFullyResolvedTransform();
            copy.Eye = m.TransformPosition(Eye);
            copy.Target = m.TransformPosition(Target);
            copy.Up = TransformDirection(m, Up);
            // Drops the untransformed planes added above, so each plane appears once, in its moved
            // form.
            copy.ClippingPlanes.Clear();
            foreach (var plane in ClippingPlanes)
            {
                copy.ClippingPlanes.Add(new Plane3d(m.TransformPosition(plane.PointOnPlane), TransformDirection(m, plane.NormalVector)));
            }
            return copy;
        }

        private static Vector3d TransformDirection(Matrix4x4 m, Vector3d direction)
        {
            // Subtracting the image of the origin removes the translation part, then the result is
            // normalized. Example: a pure shift by (5,0,0) maps Up (0,1,0) to (5,1,0) minus
            // (5,0,0), which is (0,1,0) again.
            var result = m.TransformPosition(direction).Subtract(m.TransformPosition(new Vector3d()));
            result.NormalizeInPlace();
            return result;
        }

        private static ClippingPlaneInfo CopyInfo(ClippingPlaneInfo info)
        {
            if (info == null)
            {
                return null;
            }
            // The enabled array is cloned, so toggling a flag on the copy leaves this view's flags
            // unchanged.
            return new ClippingPlaneInfo { primaryClippingPlane = info.primaryClippingPlane, enabled = (bool[])info.enabled.Clone() };
        }

        private static int NewViewId(ICadDocument document)
        {
            // The product must be a CadProduct or the cast throws; every view created this way
            // draws its own id from that product's counter.
            return ((CadProduct)document.GetProduct()).NewId();
        }
    }
}
