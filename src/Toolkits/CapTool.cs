/*
 * Builds section caps for views that have clipping planes, in two modes. The lightweight path
 * takes each plane of each top-level cut view, gathers cap polygons from every visible part and
 * body mesh, tessellates them and attaches the result to the view as section cap geometry. The
 * heavyweight path handles views with two or more planes. It clips each affected part mesh against
 * all planes, adds cap faces trimmed by the other planes, and inserts the result as a new part
 * instance beside the original, then clears those views' planes. Most helpers read and overwrite
 * the shared plane and transform fields, so each step must set them before Evaluate or any
 * clipping runs.
 */
using Selmevex.Core.Component.Render.Renderer;
using Selmevex.Core.Framework;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Proxies;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Loader;
using Selmevex.Core.Framework.Utility.Math;
using SelmevexSG;
using System;
using System.Collections.Generic;
using System.Linq;
using Color = System.Drawing.Color;

namespace Selmevex.Core.Component.Render.Implementation.Toolkits
{
    /// <summary>
    /// Instances hold per-run state in fields: the current plane coefficients, transforms, counters
    /// and cap lists. Each public entry point processes a whole document, and the helpers below
    /// pass results to each other through these fields rather than through return values, so calls
    /// on one instance share that state.
    /// </summary>
    public class CapTool : ICapTool
    {
        /// <summary>
        /// Negative on purpose. Each retry pass multiplies it by the pass count, so passes 0, 1 and
        /// 2 give expansions of 0, -2e-6 and -4e-6. Each pass then moves the plane point along the
        /// normal by the negated value.
        /// </summary>
        private const double s_BoundsExpansion = -2e-6;
        /// <summary>
        /// Distance band around a plane inside which ClipCapTriangles treats a vertex as lying on
        /// it: such a vertex is kept and never starts an edge crossing. With a unit normal, a
        /// vertex 5e-7 above the plane counts as on it, while one 2e-6 above is dropped.
        /// </summary>
        private const double s_ClipTolerance = 1e-6;
        /// <summary>
        /// Appended to the Name of every part made by the heavyweight path;
        /// UpdateEntityIdsToShowForNonCutViews looks for it to skip those parts when it expands
        /// assemblies into instances.
        /// </summary>
        private const string s_cutPartNameTag = "_CHOPPED_PART";
        /// <summary>
        /// ViewCap objects built for the view being processed by the lightweight path, one per
        /// retry pass of each plane. Outside test mode they are turned into geometry and cleared
        /// after each view; in test mode they keep accumulating.
        /// </summary>
        private List<ViewCap> m_viewCaps = new List<ViewCap>();
        /// <summary>
        /// Holds the ViewCap of the last pass for each processed plane, across all views and all
        /// runs of this instance, since nothing in this class clears it. GetViewCapList hands out
        /// this same list.
        /// </summary>
        private readonly List<ViewCap> m_viewCapsList = new List<ViewCap>();
        private readonly bool m_capOnlyPrimaryClippingPlane;
        private readonly bool m_testMode;
        /// <summary>
        /// The ViewCap that BuildLightWeightPartCap appends each new PartCap to; it is replaced on
        /// every retry pass before the occurrences are visited.
        /// </summary>
        private ViewCap m_currentViewCap;
        /// <summary>
        /// Loop condition of the retry loop in AddLightWeightViewCapsOldVersion; each pass resets
        /// it to false before building.
        /// </summary>
        private bool m_retryWithExpandedBounds = true;
        /// <summary>
        /// Fully resolved transform of the part occurrence being handled, set by IsFoundPartToCut
        /// and BuildLightWeightPartCapNewVersion. m_invTransform is its inverse and maps world
        /// points into the part's local frame.
        /// </summary>
        private Matrix4x4 m_currentTransform;
        private Matrix4x4 m_invTransform;
        /// <summary>
        /// Coefficients of the current plane a*x + b*y + c*z + d = 0, with (a, b, c) the unit
        /// normal. Every clipping step reads them through Evaluate or directly, so they must first
        /// be set for the intended plane and in the intended coordinate frame.
        /// </summary>
        private double m_a;
        private double m_b;
        private double m_d;
        private double m_c;
        /// <summary>
        /// World-space unit normal and point of the current plane; the lightweight cap builder
        /// offsets cap vertices along m_planeNormal.
        /// </summary>
        private Vector3d m_planeNormal;
        private Vector3d m_planePoint;
        /// <summary>
        /// Expansion for the current retry pass, also folded into the vertex offset in
        /// CreateCapPartForLightWeightCap.
        /// </summary>
        private double m_boundsExpansion;
        /// <summary>
        /// Next free face id for the part being rebuilt. It starts one above the largest face id of
        /// the source mesh, so cap faces and the mesh key never reuse an original face id.
        /// </summary>
        private uint m_nextPid;
        /// <summary>
        /// Running vertex and normal counts of the PartMesh under construction. BuildPart and
        /// CreatePartGeomForHeavyWeightCap append one position and one normal per vertex and index
        /// strips by these counts, so they equal that mesh's PositionList and NormalList sizes
        /// while it is being filled.
        /// </summary>
        private int m_bodyV;
        private int m_bodyN;

        /// <summary>
        /// capOnlyPrimaryClippingPlane limits the lightweight path to the plane a view marks as
        /// primary; testMode keeps lightweight caps out of the document and leaves them in the cap
        /// lists.
        /// </summary>
        public CapTool(bool capOnlyPrimaryClippingPlane, bool testMode)
        {
            m_capOnlyPrimaryClippingPlane = capOnlyPrimaryClippingPlane;
            m_testMode = testMode;
        }

        private bool TestMode
        {
            get { return m_testMode; }
        }

        /// <summary>
        /// Returns the field itself, so callers see later additions and can change its contents.
        /// </summary>
        public List<ViewCap> GetViewCapList()
        {
            return m_viewCapsList;
        }

        /// <summary>
        /// Counts a document as capped when any view, not only a top-level view, has at least one
        /// clipping plane.
        /// </summary>
        public bool DocumentContainsCaps(ICadDocument cadDocument)
        {
            return cadDocument.GetProduct().Views.Any(n => n.ClippingPlaneCount > 0);
        }

        /// <summary>
        /// Round-trips polygons through a Primitives set: one Polygon group per input polygon, then
        /// Compress, then reads every group back as a vertex list. Groups that come back with fewer
        /// than three vertices are dropped, so the output can hold fewer polygons than the input,
        /// and an empty input gives an empty list.
        /// </summary>
        public List<List<Vector3d>> CompressPoly(List<List<Vector3d>> polygons)
        {
            var primitivesToAdd = new Framework.Primitives.Primitives();
            foreach (var poly in polygons)
            {
                var vertexIndexOfPoly = new List<int>();
                var primitiveGroupForPoly = new PrimitiveGroup(PrimitiveType.Polygon);
                primitivesToAdd.AddPrimitiveGroup(primitiveGroupForPoly);
                primitivesToAdd.AddVertexIndexList(primitiveGroupForPoly, vertexIndexOfPoly);
                for (var i = 0; i < poly.Count; ++i)
                {
                    var p = poly[i];
                    // Coordinates are stored as float, so the returned points carry single
                    // precision even though Vector3d is double.
                    var id = primitivesToAdd.AddVertex((float)p.X, (float)p.Y, (float)p.Z);
                    vertexIndexOfPoly.Add(id);
                }
            }

            primitivesToAdd.Compress();

            var compressedPoly = new List<List<Vector3d>>();
            foreach (var pg in primitivesToAdd.PrimitiveGroups)
            {
                var poly = new List<Vector3d>();
                // Every index list of a group is concatenated into one polygon in stored order.
                foreach (var list in pg.VertexIndexData)
                {
                    foreach (var vi in list)
                    {
                        var po = primitivesToAdd.GetVertex(vi).ToPoint3d();
                        poly.Add(new Vector3d(po));
                    }
                }
                if (poly.Count > 2)
                    compressedPoly.Add(poly);
            }
            return compressedPoly;
        }

        /// <summary>
        /// Tries the CapPartVersion2 builder first and uses CapPartVersion1 only when it returns
        /// null. The result is then compressed with this tool passed in; the final flag, named
        /// testMode here, receives compressClippingPlaneCaps from both callers.
        /// </summary>
        private CapInData BuildPolygons(PartMesh partMesh, Matrix4x4 toolMtx, Vector3d planeNormal, double a, double b, double c, double d, bool testMode)
        {
            CapInData capInData = new CapPartVersion2().BuildCapPolygonsForCurrentMesh(partMesh, toolMtx, planeNormal, a, b, c, d);
            if (capInData == null)
                capInData = new CapPartVersion1().BuildCapPolygonsForCurrentMesh(partMesh, toolMtx, planeNormal, a, b, c, d);
            capInData.Compress(this, testMode);
            return capInData;
        }

        /// <summary>
        /// Both public entry points only forward to their implementations; this one reorders the
        /// arguments so that progressTracker comes before the compression flag.
        /// </summary>
        public void AddLightWeightViewCaps(ICadDocument cadDocument, Color capColor, bool usePartOccurrenceColor, bool compressClippingPlaneCaps, ProgressTracker progressTracker)
        {
            AddLightWeightViewCapsOldVersion(cadDocument, capColor, usePartOccurrenceColor, progressTracker, compressClippingPlaneCaps);
        }

        public void AddHeavyWeightViewCaps(ICadDocument cadDocument, Color capColor, bool usePartOccurrenceColor, bool compressClippingPlaneCaps, ProgressTracker progressTracker)
        {
            AddHeavyWeightViewCapsNewVersion(cadDocument, capColor, usePartOccurrenceColor, compressClippingPlaneCaps, progressTracker);
        }

        /// <summary>
        /// For each top-level view with clipping planes, builds caps plane by plane, then outside
        /// test mode turns every PartCap with more than two vertices into supplemental geometry on
        /// that view. Progress advances once per view.
        /// </summary>
        private void AddLightWeightViewCapsOldVersion(ICadDocument cadDocument, Color capColor, bool usePartOccurrenceColor, ProgressTracker progressTracker, bool compressClippingPlaneCaps)
        {
            progressTracker.SetStatus("Creating lightweight section caps...");
            var cadProduct = cadDocument.GetProduct();
            // One dictionary is passed to GenerateEvaluatedNamedView for every view and every pass
            // of this run.
            var evaluatedOccurrences = new Dictionary<int, ICadOccurrence[]>();
            var capNumber = 1;
            var cutViews = cadProduct.TopLevelViews.Where(n => n.ClippingPlaneCount > 0).ToArray();
            progressTracker.Init(cutViews.Length);

            foreach (var cutView in cutViews)
            {
                progressTracker.SetStatus("Processing section caps for view " + cutView.PublishedName + "...");
                var allPlanes = cutView.ClippingPlanes.ToList();
                for (var planeIndex = 0; planeIndex < allPlanes.Count; ++planeIndex)
                {
                    // With the primary-only option on, planes other than the view's
                    // primaryClippingPlane are skipped; when the view has no ClippingPlaneInfo,
                    // every plane is still capped.
                    if (m_capOnlyPrimaryClippingPlane && cutView.ClippingPlaneInfo != null && cutView.ClippingPlaneInfo.primaryClippingPlane != planeIndex)
                        continue;

                    const int expandBounds = 3;
                    var expandCount = 0;
                    m_retryWithExpandedBounds = true;
                    // Repeats while m_retryWithExpandedBounds is set and fewer than three passes
                    // have run. Each pass rebuilds the plane from the source plane, so expansions
                    // do not add up from one pass to the next.
                    while (m_retryWithExpandedBounds && expandCount < expandBounds)
                    {
                        m_retryWithExpandedBounds = false;
                        var plane = allPlanes[planeIndex];
                        m_planePoint = plane.PointOnPlane;
                        m_planeNormal = new Vector3d(plane.NormalVector);
                        m_planeNormal.NormalizeInPlace();
                        // The condition below is false on pass 0, so the plane point is shifted
                        // only from pass 1 on.
                        m_boundsExpansion = expandCount * s_BoundsExpansion;
                        if (m_boundsExpansion < 0.0)
                        {
                            var fudgedPoint = new Vector3d(m_planePoint);
                            m_planePoint = fudgedPoint.ScaleAndAdd(m_planeNormal, -m_boundsExpansion);
                        }
                        m_a = m_planeNormal.X;
                        m_b = m_planeNormal.Y;
                        m_c = m_planeNormal.Z;
                        // d makes the plane point evaluate to zero. For normal (0, 0, 1) and point
                        // (0, 0, 5), d = -5, so Evaluate gives 2 for (0, 0, 7) and -1 for (0, 0,
                        // 4).
                        m_d = -m_a * m_planePoint.X - m_b * m_planePoint.Y - m_c * m_planePoint.Z;

                        m_currentViewCap = new ViewCap(cutView);
                        // Each pass adds its own ViewCap, so a plane run for three passes leaves
                        // three entries in m_viewCaps, and all of them are turned into geometry
                        // later.
                        m_viewCaps.Add(m_currentViewCap);

                        var evaluatedView = cadProduct.GenerateEvaluatedNamedView(cutView, evaluatedOccurrences);
                        // Only visible part occurrences that are not deleted are capped; other
                        // occurrence kinds are filtered out by type.
                        var occurrences = evaluatedView.GetAllVisibleOccurrences().ToList().OfType<ICadPartOccurrence>().Where(n => !n.IsDeleted);
                        BuildLightWeightViewCap(cadProduct, evaluatedView, occurrences, capColor, usePartOccurrenceColor, compressClippingPlaneCaps);
                        ++expandCount;
                    }
                    // Only the ViewCap from the final pass of the plane is recorded here.
                    m_viewCapsList.Add(m_currentViewCap);
                }

                // Let's build the "heavyweight" actual view cap geometry.
                if (!TestMode)
                {
                    // Runs once per view, after all its planes, over every pass's ViewCap. Parts
                    // whose primitives are missing or have two or fewer vertices get no geometry.
                    foreach (var viewCap in m_viewCaps)
                        foreach (var partCap in viewCap.partCapList)
                            if (partCap.primitives != null && partCap.primitives.VertexCount > 2)
                                AddCapGeom(cadProduct, cutView, partCap, ref capNumber);

                    // Clearing here keeps the caps of one view from being attached to the next
                    // view.
                    m_viewCaps.Clear();
                }
                progressTracker.FinishedItem();
            }

            progressTracker.SetStatus("Finishing view caps...");
        }
        /// <summary>
        /// Removes section cap geometry from every top-level view, which covers what the
        /// lightweight path attached.
        /// </summary>
        public void DeleteTemporaryLightWeightViewCaps(ICadDocument document)
        {
            foreach (var view in document.GetProduct().TopLevelViews)
                view.ClearSectionCapGeometry();
        }

        /// <summary>
        /// capNumber is passed by ref so the counter keeps running across views and planes. This
        /// gives every cap a distinct number in its names.
        /// </summary>
        private static void AddCapGeom(ICadProduct cadProduct, INamedView view, PartCap partCap, ref int capNumber)
        {
            var capGeometry = cadProduct.RootAssembly.CreateCadGeometry(null, SupplementalGeometryType.Polygon);
            capGeometry.SectionCapPartOccurrenceId = partCap.partOccurrenceId;
            partCap.capGeometry = capGeometry;
            // Names combine the running cap number, view and part; for example, cap 3 of part P in
            // view A is Selmevex_Cap3_A_P. For a part that is really a body, the published name
            // also carries the owning assembly's name.
            capGeometry.Name = "Selmevex_Cap" + capNumber.ToString() + "_" + partCap.viewName + "_" + partCap.partName;
            if (partCap.isPartActuallyABody)
                capGeometry.PublishedName = "Selmevex_Cap" + capNumber.ToString() + "_" + partCap.viewName + "_" + partCap.assemblyName + "_" + partCap.partName;
            else
                capGeometry.PublishedName = "Selmevex_Cap" + capNumber.ToString() + "_" + partCap.viewName + "_" + partCap.partName;
            capGeometry.ActionId = 502;
            // The cap geometry takes the PartCap's primitives as its visual representation, and
            // partCap.capGeometry points back at it.
            capGeometry.VisualRepresentation = partCap.primitives;
            view.AddSectionCapGeometry(capGeometry);
            ++capNumber;
        }

        /// <summary>
        /// Result for one part occurrence in one lightweight pass: naming data plus the cap
        /// primitives, and later the geometry built from them.
        /// </summary>
        public class PartCap
        {
            public string viewName;
            public string partName;
            public int partOccurrenceId;
            public Framework.Primitives.Primitives primitives;
            public ICadSupplementalGeometry capGeometry;
            public bool isPartActuallyABody;
            public string assemblyName;
        }

        /// <summary>
        /// Groups the PartCaps built for one view during one pass of one plane.
        /// </summary>
        public class ViewCap
        {
            public readonly INamedView view;
            public readonly List<PartCap> partCapList = new List<PartCap>();

            public ViewCap(INamedView view)
            {
                this.view = view;
            }
        }

        /// <summary>
        /// Per-face container used while rebuilding a heavyweight mesh: face id and color taken
        /// from a TriStripFace, with its triangles held as Primitives.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private class PrimitiveFace
        {
            public bool HasColorAttribute;
            public Color4f Color;
            public int FacePid;
            public Framework.Primitives.Primitives Primitives = new Framework.Primitives.Primitives();
        }

        /// <summary>
        /// Ordered list of PrimitiveFaces whose order matches the face order of the PartMesh it was
        /// built from.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private class PrimitivePart
        {
            public void AddFace(PrimitiveFace primitiveFace)
            {
                Faces.Add(primitiveFace);
            }

            public List<PrimitiveFace> Faces = new List<PrimitiveFace>();
        }

        /// <summary>
        /// Nothing is built when the product has no root occurrence; otherwise each occurrence is
        /// capped against the current plane fields.
        /// </summary>
        private void BuildLightWeightViewCap(ICadProduct cadProduct, IEvaluatedNamedView view, IEnumerable<ICadPartOccurrence> occurrenceList, Color capColor, bool usePartOccurrenceColor, bool compressClippingPlaneCaps)
        {
            if (cadProduct.RootOccurrence == null) return;
            foreach (var occurrence in occurrenceList)
                BuildLightWeightPartCap(occurrence, view, capColor, usePartOccurrenceColor, compressClippingPlaneCaps);
        }

        /// <summary>
        /// True only when the part has a sharable mesh whose mesh exists and is of BRep or
        /// Tessellation type; Generated or missing meshes are rejected.
        /// </summary>
        private bool IsPartValidForRendering(ICadPartOccurrence partOccurrence)
        {
            var sharableMesh = partOccurrence.ReferencedPart.GetSharableMesh();
            if (sharableMesh != null)
            {
                var mesh = sharableMesh.GetMesh();
                if (mesh != null && (mesh.PartMeshType == PartMeshType.BRep || mesh.PartMeshType == PartMeshType.Tessellation)) return true;
                return false;
            }
            return false;
        }

        /// <summary>
        /// Builds one PartCap from the part mesh plus the mesh of every visible body occurrence
        /// under it, all placed by the occurrence's view transform and cut by the current plane
        /// fields. Their polygons are pooled and tessellated in one call, so a part and its bodies
        /// yield one triangle set.
        /// </summary>
        private void BuildLightWeightPartCap(ICadPartOccurrence partOccurrence, IEvaluatedNamedView view, Color capColor, bool usePartOccurrenceColor, bool compressClippingPlaneCaps)
        {
            if (!IsPartValidForRendering(partOccurrence)) return;
            if (usePartOccurrenceColor)
                capColor = GetOccurrenceMaterialColor(partOccurrence);
            var partCap = new PartCap();
            m_currentViewCap.partCapList.Add(partCap);
            var toolMtx = partOccurrence.GetFullyResolvedTransformForView(view);
            var partCapData = BuildPolygons(partOccurrence.ReferencedPart.GetSharableMesh().GetMesh(), toolMtx, m_planeNormal, m_a, m_b, m_c, m_d, compressClippingPlaneCaps);
            // Body polygons are appended to the part's CapInData so that one tessellation covers
            // them all; hidden body occurrences are left out.
            foreach (ICadBodyOccurrence bodyOccurrence in partOccurrence.BodyNodes)
            {
                if (!view.IsOccurrenceVisible(bodyOccurrence)) continue;
                var body = bodyOccurrence.ReferencedEntity as ICadBody;
                var bodyCapData = BuildPolygons(body.GetMesh(), toolMtx, m_planeNormal, m_a, m_b, m_c, m_d, compressClippingPlaneCaps);
                foreach (var polygon in bodyCapData.polygons)
                    partCapData.polygons.Add(polygon);
            }
            var capParts = ClipCapsPolygons(partCapData);
            partCap.viewName = m_currentViewCap.view.PublishedName;
            partCap.partName = partOccurrence.ReferencedPart.PublishedName;
            partCap.partOccurrenceId = partOccurrence.Id;
            partCap.isPartActuallyABody = partOccurrence.ReferencedPart.IsPartActuallyABody;
            // Only for a part that is really a body is the parent looked up as an assembly
            // occurrence, to add its assembly name to the published cap name.
            if (partCap.isPartActuallyABody)
            {
                ICadAssemblyOccurrence asmOcc = partOccurrence.Parent as ICadAssemblyOccurrence;
                partCap.assemblyName = asmOcc.ReferencedAssembly.PublishedName;
            }
            // Uses m_planeNormal and m_boundsExpansion as they stand for the current pass.
            partCap.primitives = CreateCapPartForLightWeightCap(capParts, capColor);
        }

        /// <summary>
        /// Handles every view. Views with at most one plane, and views where no new instance
        /// results, go on a list for later entity updates. For the rest, occurrences are cut into
        /// new instances, which are added to the view's shown entities and to matching GD&amp;T
        /// associations. Finally, planes are removed from every view that had more than one, and
        /// the occurrence tree is rebuilt.
        /// </summary>
        private void AddHeavyWeightViewCapsNewVersion(ICadDocument document, Color capColor, bool usePartOccurrenceColor, bool compressClippingPlaneCaps, ProgressTracker progressTracker)
        {
            progressTracker.SetStatus("Creating heavyweight section caps...");
            var cadProduct = document.GetProduct();
            var viewsWithoutOccurrenceCutting = new List<INamedView>();
            var additionalInstanceCreated = false;
            var allViews = cadProduct.Views.ToArray();
            progressTracker.Init(allViews.Length);

            for (var i = 0; i < allViews.Length; ++i)
            {
                var view = allViews[i];
                // A single plane is left to the lightweight path; such a view also keeps its
                // plane, since only views with more than one are cleared below.
                if (view.ClippingPlaneCount <= 1)
                {
                    viewsWithoutOccurrenceCutting.Add(view);
                    progressTracker.FinishedItem();
                    continue;
                }
                // Besides returning the occurrences to cut, this removes the view's temporary
                // fingerprints and re-adds those of occurrences that need no cutting.
                var visibleOccurrenceListForCutting = GetOccurrenceListForCutting(view);
                var occurrenceListForAdditionalInstanceCreation = new Dictionary<ICadPartOccurrence, List<ICadInstance>>();
                progressTracker.SetStatus("Processing section caps for view " + view.PublishedName + "...");
                // Unlike the lightweight path, no shared dictionary is used here; null is passed
                // for it.
                var evaluatedView = cadProduct.GenerateEvaluatedNamedView(view, null);
                BuildLightWeightViewCapNewVersion(cadProduct, view, evaluatedView, capColor, usePartOccurrenceColor, compressClippingPlaneCaps, visibleOccurrenceListForCutting, ref occurrenceListForAdditionalInstanceCreation);

                // No part of this view produced a new instance, so it is handled like an uncut
                // view.
                if (occurrenceListForAdditionalInstanceCreation.Count == 0)
                {
                    viewsWithoutOccurrenceCutting.Add(view);
                    progressTracker.FinishedItem();
                    continue;
                }
                additionalInstanceCreated = true;
                UpdateEntityIdsToShow(view, occurrenceListForAdditionalInstanceCreation);
                AttachGdtsToSectionPlanes(document, occurrenceListForAdditionalInstanceCreation);
                progressTracker.FinishedItem();
            }
            // Needed only once some instance was created, because only then can an assembly shown
            // in these views contain chopped instances.
            if (additionalInstanceCreated) UpdateEntityIdsToShowForNonCutViews(document, viewsWithoutOccurrenceCutting);
            // The cut geometry now lives in the new instances, so these views' planes are removed;
            // views with one plane keep theirs.
            for (var i = 0; i < cadProduct.Views.Count; ++i)
                if (cadProduct.Views[i].ClippingPlaneCount > 1)
                    cadProduct.Views[i].ClearClippingPlanes();
            cadProduct.RebuildOccurrenceTree();
            progressTracker.SetStatus("Finishing view caps...");
        }

        /// <summary>
        /// For each listed view, replaces each temporary fingerprint that names an assembly with
        /// one fingerprint per leaf instance below that assembly, skipping instances whose part
        /// name carries the chopped tag. A fingerprint whose last path id is not an assembly is
        /// left in place.
        /// </summary>
        private void UpdateEntityIdsToShowForNonCutViews(ICadDocument document, List<INamedView> viewsWithoutOccurrenceCutting)
        {
            foreach (var view in viewsWithoutOccurrenceCutting)
            {
                var temporaryOccurrenceFingerprints = new List<TemporaryOccurrencesFingerprint>();
                foreach (var entityToShow in view.EntitiesToShow)
                {
                    if (entityToShow is TemporaryOccurrencesFingerprint)
                        temporaryOccurrenceFingerprints.Add((TemporaryOccurrencesFingerprint)entityToShow);
                }
                foreach (var temporaryOccurrenceFingerprint in temporaryOccurrenceFingerprints)
                {
                    // The last id of the breadcrumb path is taken as the assembly to expand.
                    var idToBeCut = temporaryOccurrenceFingerprint.BreadCrumbPath.Path.Last();
                    var assemblyToBeCut = document.GetProduct().AssemblyById(idToBeCut);
                    if (assemblyToBeCut == null) continue;

                    view.RemoveEntityToShow(temporaryOccurrenceFingerprint);
                    var requiredAssemblyInstanceList = GetRequiredAssemblyInstancesFromTheCuttingPart(assemblyToBeCut);
                    foreach (var instanceToAdd in requiredAssemblyInstanceList)
                    {
                        if (instanceToAdd.ReferencedEntity.Name.Contains(s_cutPartNameTag))
                            continue;
                        var fp = GetTemporaryOccurrenceFingerprintFromInstance(instanceToAdd);
                        if (!view.EntitiesToShow.Contains(fp))
                            view.AddEntityToShow(fp);
                    }
                }
            }
        }

        private List<ICadInstance> GetRequiredAssemblyInstancesFromTheCuttingPart(ICadAssembly occurrenceToBeCut)
        {
            var occurrenceMaintainedList = new List<ICadInstance>();
            CollectAssemblyInstances(occurrenceToBeCut, occurrenceMaintainedList);
            return occurrenceMaintainedList;
        }

        /// <summary>
        /// Depth-first walk: instances that reference an assembly are descended into, and every
        /// other instance is collected once, in walk order. An assembly with no instances adds
        /// nothing.
        /// </summary>
        private void CollectAssemblyInstances(ICadAssembly cadAssembly, List<ICadInstance> occurrenceMaintainedList)
        {
            foreach (var instance in cadAssembly.Instances)
            {
                if (instance.ReferencedAssembly != null)
                    CollectAssemblyInstances(instance.ReferencedAssembly, occurrenceMaintainedList);
                else
                {
                    if (!occurrenceMaintainedList.Contains(instance))
                        occurrenceMaintainedList.Add(instance);
                }
            }
        }

        /// <summary>
        /// For each part-type GD&amp;T association, finds the cut occurrences of the same part and,
        /// in each new part made from them, the face with the associated face id. When exactly one
        /// such face exists, a copy of the association pointing at the new part is added. This
        /// works because rebuilt faces keep their original FacePid.
        /// </summary>
        private void AttachGdtsToSectionPlanes(ICadDocument document, Dictionary<ICadPartOccurrence, List<ICadInstance>> occurrenceDictionaryWithAdditionalInstancesInTheList)
        {
            foreach (var gdtAnnotation in document.GetProduct().GdtAnnotations)
            {
                // Associations are copied into a list first, so adding new ones inside the loop
                // does not touch the sequence being enumerated.
                var gdtAssociatedEntityList = new List<CoreEntityId>();
                gdtAssociatedEntityList.AddRange(gdtAnnotation.GdtAssociations.Where(n => n.EntityType == EntityType.CadPart));
                foreach (var gdtAssociatedEntity in gdtAssociatedEntityList)
                {
                    foreach (var partOccInToBeCut in occurrenceDictionaryWithAdditionalInstancesInTheList.Keys)
                    {
                        if (gdtAssociatedEntity.ParentId != partOccInToBeCut.ReferencedPart.Id) continue;
                        foreach (var sectionPlaneInstance in occurrenceDictionaryWithAdditionalInstancesInTheList[partOccInToBeCut])
                        {
                            var sectionPlaneReferencedPart = (ICadPart)sectionPlaneInstance.ReferencedEntity;
                            // A face id that was clipped away, or that appears on several faces,
                            // gives no match.
                            var isFound = sectionPlaneReferencedPart.GetMesh().TriStripFaceList.Count(n => n.FacePid == gdtAssociatedEntity.EntityId) == 1;
                            if (isFound == false) continue;
                            var newGdtAssociatedEntityId = new CoreEntityId(gdtAssociatedEntity.EntityType, gdtAssociatedEntity.EntityId, sectionPlaneReferencedPart.Id);
                            gdtAnnotation.AddGdtAssociation(newGdtAssociatedEntityId);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The fingerprint path is [InstanceMarker, instance id], the same two-element form that
        /// GetOccurrenceListForCutting decodes.
        /// </summary>
        private TemporaryOccurrencesFingerprint GetTemporaryOccurrenceFingerprintFromInstance(ICadInstance instance)
        {
            var currentPath = new CadDocBreadCrumbPath();
            currentPath.AddId(TemporaryOccurrencesFingerprint.InstanceMarker);
            currentPath.AddId(instance.Id);
            return new TemporaryOccurrencesFingerprint(currentPath);
        }

        /// <summary>
        /// Shows every new instance in the view that produced it.
        /// </summary>
        private void UpdateEntityIdsToShow(INamedView view, Dictionary<ICadPartOccurrence, List<ICadInstance>> occurrenceDictionaryWithAdditionalInstancesInTheList)
        {
            foreach (var instanceList in occurrenceDictionaryWithAdditionalInstancesInTheList.Values)
                foreach (var instance in instanceList)
                    view.AddEntityToShow(GetTemporaryOccurrenceFingerprintFromInstance(instance));
        }

        /// <summary>
        /// Empties the view of temporary fingerprints and expands each into part occurrences.
        /// Two-id paths headed by InstanceMarker name one instance, and those headed by
        /// ComponentMarker name every occurrence of a component. Any other path is read as an
        /// occurrence breadcrumb whose first id is replaced by the root assembly id. Occurrences
        /// that cross no plane get an instance fingerprint back; the rest are returned for cutting.
        /// </summary>
        private List<ICadPartOccurrence> GetOccurrenceListForCutting(INamedView view)
        {
            var fullOccurrenceList = new List<ICadPartOccurrence>();
            var tempOccurrenceFingerprintList = new List<TemporaryOccurrencesFingerprint>();
            // Fingerprints are gathered first and removed afterwards, so EntitiesToShow is not
            // changed while it is enumerated.
            foreach (var entityToShow in view.EntitiesToShow)
            {
                if (entityToShow is TemporaryOccurrencesFingerprint)
                    tempOccurrenceFingerprintList.Add((TemporaryOccurrencesFingerprint)entityToShow);
            }
            foreach (var tempOccurrenceFingerprint in tempOccurrenceFingerprintList)
            {
                view.RemoveEntityToShow(tempOccurrenceFingerprint);
                // For example, path [InstanceMarker, 42] selects instance 42 and every part
                // occurrence below it.
                if (tempOccurrenceFingerprint.BreadCrumbPath.Path.Count == 2 && tempOccurrenceFingerprint.BreadCrumbPath.Path[0] == TemporaryOccurrencesFingerprint.InstanceMarker)
                {
                    var instanceId = tempOccurrenceFingerprint.BreadCrumbPath.Path[1];
                    var instance = view.OwnerCadDoc.GetProduct().InstanceById(instanceId);
                    AddPartOccurrences(ref fullOccurrenceList, instance);
                }
                else if (tempOccurrenceFingerprint.BreadCrumbPath.Path.Count == 2 && tempOccurrenceFingerprint.BreadCrumbPath.Path[0] == TemporaryOccurrencesFingerprint.ComponentMarker)
                {
                    var componentId = tempOccurrenceFingerprint.BreadCrumbPath.Path[1];
                    var component = view.OwnerCadDoc.GetProduct().ComponentById(componentId);
                    if (component != null)
                    {
                        foreach (var occurrence in component.Occurrences)
                            AddPartOccurrences(ref fullOccurrenceList, occurrence.Instance);
                    }
                }
                else
                {
                    CadDocBreadCrumbPath cadDocBreadCrumbPath = null;
                    if (tempOccurrenceFingerprint.BreadCrumbPath != null)
                    {
                        cadDocBreadCrumbPath = new CadDocBreadCrumbPath();
                        // The rebuilt path keeps every id after the first, so [x, 7, 9] becomes
                        // [root id, 7, 9].
                        cadDocBreadCrumbPath.AddId(view.OwnerCadDoc.GetProduct().RootAssembly.Id);
                        for (var i = 1; i < tempOccurrenceFingerprint.BreadCrumbPath.Path.Count; ++i)
                            cadDocBreadCrumbPath.AddId(tempOccurrenceFingerprint.BreadCrumbPath.Path[i]);
                    }
                    var occ = view.OwnerCadDoc.GetProduct().OccurrenceByBreadcrumb(cadDocBreadCrumbPath.Path);
                    AddPartOccurrences(ref fullOccurrenceList, occ.Instance);
                }
            }

            var validOccurrencesForCutting = new List<ICadPartOccurrence>();
            foreach (var partOcc in fullOccurrenceList)
            {
                // Occurrences found on no plane's positive side are shown again through an
                // instance fingerprint; cut candidates are not re-added here.
                if (IsFoundPartToCut(partOcc, view))
                    validOccurrencesForCutting.Add(partOcc);
                else
                    view.AddEntityToShow(GetTemporaryOccurrenceFingerprintFromInstance(partOcc.Instance));
            }

            return validOccurrencesForCutting;
        }

        /// <summary>
        /// Overwrites the shared plane fields and m_currentTransform. It stops at the first vertex
        /// found beyond any plane.
        /// </summary>
        private bool IsFoundPartToCut(ICadPartOccurrence partOcc, INamedView view)
        {
            m_currentTransform = partOcc.GetFullyResolvedTransform();
            var partMeshData = partOcc.ReferencedPart.GetMesh();
            if (partMeshData == null) return false;
            for (var planeIndex = 0; planeIndex < view.ClippingPlaneCount; ++planeIndex)
            {
                // A vertex counts only when strictly positive, with no tolerance. For normal (0,
                // 0, 1) through the origin, a vertex at z = 0 does not count and one at z = 1e-9
                // does. A part with no mesh is never cut.
                var plane = view.ClippingPlanes.ToList()[planeIndex];
                m_planePoint = plane.PointOnPlane;
                m_planeNormal = new Vector3d(plane.NormalVector);
                m_planeNormal.NormalizeInPlace();
                m_a = m_planeNormal.X;
                m_b = m_planeNormal.Y;
                m_c = m_planeNormal.Z;
                m_d = -m_a * m_planePoint.X - m_b * m_planePoint.Y - m_c * m_planePoint.Z;
                foreach (var vertex in partMeshData.PositionList)
                {
                    var transformedPoint = m_currentTransform.TransformPosition(new Vector3d(vertex.x, vertex.y, vertex.z));
                    if (Evaluate(transformedPoint) > 0)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Merges the occurrences under the instance into the list, skipping ones already present,
        /// so the combined list has no duplicates.
        /// </summary>
        private static void AddPartOccurrences(ref List<ICadPartOccurrence> fullOccurrenceList, ICadInstance instance)
        {
            var tempOccurrenceList = new List<ICadPartOccurrence>();
            CollectCadPartOccurrence(tempOccurrenceList, instance);
            foreach (var occ in tempOccurrenceList)
                if (!fullOccurrenceList.Contains(occ))
                    fullOccurrenceList.Add(occ);
        }

        /// <summary>
        /// For an instance of a part, adds every occurrence of that part, including occurrences
        /// reached through other instances; for an instance of an assembly, recurses into the
        /// assembly's instances.
        /// </summary>
        private static void CollectCadPartOccurrence(List<ICadPartOccurrence> occurrenceList, ICadInstance cadInstance)
        {
            if (cadInstance.ReferencedPart != null)
            {
                var possibleOccurrencesToAdd = cadInstance.ReferencedPart.Occurrences.OfType<ICadPartOccurrence>().Where(n => !occurrenceList.Contains(n));
                foreach (var occ in possibleOccurrencesToAdd)
                    occurrenceList.Add(occ);
            }
            else
            {
                foreach (var instance in cadInstance.ReferencedAssembly.Instances)
                    CollectCadPartOccurrence(occurrenceList, instance);
            }
        }

        /// <summary>
        /// The occurrence list comes from GetOccurrenceListForCutting without duplicates, so
        /// Dictionary.Add sees each key once. Only occurrences that yielded new instances become
        /// keys.
        /// </summary>
        private void BuildLightWeightViewCapNewVersion(ICadProduct cadProduct, INamedView cutView, IEvaluatedNamedView evaluatedView, Color capColor, bool usePartOccurrenceColor, bool compressClippingPlaneCaps, IEnumerable<ICadPartOccurrence> occurrenceList, ref Dictionary<ICadPartOccurrence, List<ICadInstance>> occurrenceDictionaryWithAdditionalInstancesInTheList)
        {
            foreach (var occurrence in occurrenceList)
            {
                var additionalInstanceListCreated = BuildLightWeightPartCapNewVersion(occurrence, cutView, evaluatedView, capColor, usePartOccurrenceColor, compressClippingPlaneCaps, cadProduct);
                if (additionalInstanceListCreated.Count > 0)
                    occurrenceDictionaryWithAdditionalInstancesInTheList.Add(occurrence, additionalInstanceListCreated);
            }
        }

        /// <summary>
        /// Handles one part occurrence. It builds world-space cap triangles for each plane, trimmed
        /// by the other planes, then clips the part mesh in local space and adds the caps. When the
        /// result has faces, a new part and an instance with the occurrence's instance transform
        /// are created in the parent assembly, and the list holds that one instance; otherwise the
        /// list is empty.
        /// </summary>
        private List<ICadInstance> BuildLightWeightPartCapNewVersion(ICadPartOccurrence partOccurrence, INamedView cutView, IEvaluatedNamedView evaluatedView, Color capColor, bool usePartOccurrenceColor, bool compressClippingPlaneCaps, ICadProduct cadProduct)
        {
            var additionInstancesCreated = new List<ICadInstance>();
            var sharableMesh = partOccurrence.ReferencedPart.GetSharableMesh();
            if (sharableMesh == null) return additionInstancesCreated;

            // Must be set before the plane loop so that m_invTransform below inverts the same
            // transform.
            m_currentTransform = partOccurrence.GetFullyResolvedTransform();

            var capOutDataList = new List<CapOutData>();
            // Parts whose mesh is not BRep or Tessellation get no caps, but their mesh is still
            // clipped below.
            if (IsPartValidForRendering(partOccurrence))
            {
                for (var planeIndex = 0; planeIndex < cutView.ClippingPlaneCount; ++planeIndex)
                {
                    var plane = cutView.ClippingPlanes.ToList()[planeIndex];
                    m_planePoint = plane.PointOnPlane;
                    m_planeNormal = new Vector3d(plane.NormalVector);
                    m_planeNormal.NormalizeInPlace();
                    m_a = m_planeNormal.X;
                    m_b = m_planeNormal.Y;
                    m_c = m_planeNormal.Z;
                    m_d = -m_a * m_planePoint.X - m_b * m_planePoint.Y - m_c * m_planePoint.Z;
                    // Cap polygons use the view-resolved transform, while the mesh clipping below
                    // uses the inverse of the fully resolved one.
                    var toolMtx = partOccurrence.GetFullyResolvedTransformForView(evaluatedView);
                    var capInData = BuildPolygons(partOccurrence.ReferencedPart.GetSharableMesh().GetMesh(), toolMtx, m_planeNormal, m_a, m_b, m_c, m_d, compressClippingPlaneCaps);
                    // ConvertCapOutData changes the plane fields, which the next iteration sets
                    // again.
                    var capOutData = ConvertCapOutData(ClipCapsPolygons(capInData), planeIndex, cutView);
                    capOutDataList.Add(capOutData);
                }
            }
            m_invTransform = m_currentTransform.Inverse();
            // Cap faces and the mesh key take ids from here on, above every face id in the source
            // mesh; a largest id of 40, for example, gives caps 41, 42 and so on.
            m_nextPid = partOccurrence.ReferencedPart.GetSharableMesh().GetMesh().GetLargestFaceId() + 1;
            // capPart is the mesh finally handed to the new part; the rebuilt mesh is appended to
            // it after compression.
            var capPart = new PartMesh();
            capPart.PartMeshType = PartMeshType.Generated;
            var partMesh = CreateCapPartForHeavyWeightCap(cutView, sharableMesh, capOutDataList, partOccurrence, capColor, usePartOccurrenceColor);
            if (partMesh.FaceCount > 0)
            {
                var instanceName = partOccurrence.ReferencedPart.PublishedName + "_" + cutView.PublishedName;
                var part = cadProduct.CreateCadPart();
                // The chopped tag on Name is what later assembly expansion skips; PublishedName
                // stays without it.
                part.Name = instanceName + s_cutPartNameTag;
                part.PublishedName = instanceName;
                part.ActionId = partOccurrence.ActionId;
                part.DefaultColor = partOccurrence.ReferencedPart.DefaultColor;
                partMesh.Compress();
                capPart.Append(partMesh);
                var meshControl = new MeshControls() { MeshGeneration = EMeshGeneration.TransientDagBase };
                // The id used here also comes from m_nextPid, after all cap faces have taken
                // theirs.
                part.SetMesh(meshControl.MakeProcessKey(1e10), capPart, meshControl, m_nextPid++, true);
                part.BBox.Set(capPart.GetBBox());
                part.BuildVizSignaturesLeaveFacePids();
                var instance = cadProduct.CreateCadInstance();
                instance.Name = instanceName;
                instance.PublishedName = instanceName;
                instance.ActionId = 502;
                instance.ReferencedEntity = part;
                // Placed in the same parent assembly, with the same instance transform, as the
                // source occurrence.
                instance.SetTransform(partOccurrence.InstanceTransform);
                partOccurrence.Parent.Instance.ReferencedAssembly.AddInstance(instance);
                additionInstancesCreated.Add(instance);
            }
            return additionInstancesCreated;
        }

        /// <summary>
        /// Clips the cap triangles of one plane by every other plane in turn, feeding each result
        /// into the next. All coordinates stay in world space, and each vertex normal is the cap's
        /// plane normal. The returned data is the output of the last clip, so at least one other
        /// plane is required; the heavyweight path calls this only with two or more planes.
        /// </summary>
        private CapOutData ConvertCapOutData(CapOutData capOutData, int capInDataPlaneIndex, INamedView cutView)
        {
            var planeNormalInformation = new Coords3f(capOutData.planeNormal);
            CapOutData previousData = null;
            var currentData = new CapOutData(capOutData.planeNormal);
            for (var planeIndex = 0; planeIndex < cutView.ClippingPlaneCount; ++planeIndex)
            {
                if (planeIndex == capInDataPlaneIndex) continue;
                // previousData is the original cap data for the first other plane and the prior
                // result afterwards. With planes 0, 1 and 2 and cap index 1, plane 0 clips the
                // input and plane 2 clips that result.
                previousData = previousData == null ? capOutData : currentData;
                currentData = new CapOutData(capOutData.planeNormal);
                var plane = cutView.ClippingPlanes.ToList()[planeIndex];
                m_planePoint = plane.PointOnPlane;
                m_planeNormal = new Vector3d(plane.NormalVector);
                m_planeNormal.NormalizeInPlace();
                m_a = m_planeNormal.X;
                m_b = m_planeNormal.Y;
                m_c = m_planeNormal.Z;
                m_d = -m_a * m_planePoint.X - m_b * m_planePoint.Y - m_c * m_planePoint.Z;
                // triangleCoords is read as consecutive triples; ClipCapTriangles turns each
                // triangle into zero, one or two triangles.
                for (var j = 0; j < previousData.triangleCoords.Count; j += 3)
                {
                    var coord1 = new Coords3f(previousData.triangleCoords[j]);
                    var coord2 = new Coords3f(previousData.triangleCoords[j + 1]);
                    var coord3 = new Coords3f(previousData.triangleCoords[j + 2]);
                    var triangleInput = new TriangleInput();
                    triangleInput.coord[0] = coord1;
                    triangleInput.coord[1] = coord2;
                    triangleInput.coord[2] = coord3;
                    triangleInput.normal[0] = planeNormalInformation;
                    triangleInput.normal[1] = planeNormalInformation;
                    triangleInput.normal[2] = planeNormalInformation;
                    var triangulatedList = ClipCapTriangles(triangleInput);
                    foreach (var triangle in triangulatedList)
                    {
                        var vertex1 = triangle.coord[0];
                        var vertex2 = triangle.coord[1];
                        var vertex3 = triangle.coord[2];
                        currentData.triangleCoords.Add(new Vector3d(vertex1.x, vertex1.y, vertex1.z));
                        currentData.triangleCoords.Add(new Vector3d(vertex2.x, vertex2.y, vertex2.z));
                        currentData.triangleCoords.Add(new Vector3d(vertex3.x, vertex3.y, vertex3.z));
                    }
                }
            }
            return currentData;
        }

        /// <summary>
        /// Clips the source mesh plane by plane. Plane 0 reads the original mesh, each later plane
        /// reads the mesh produced by the previous one, and each pass resets the vertex counters
        /// for its fresh mesh. Cap faces are then added, and the mesh goes through PrimitivePart
        /// and back to compress its data and average its normals.
        /// </summary>
        private PartMesh CreateCapPartForHeavyWeightCap(INamedView cutView, ICadSharableMeshData partData, List<CapOutData> capOutData, ICadPartOccurrence partOccurrence, Color capColor, bool usePartOccurrenceColor)
        {
            PartMesh nextPartMesh = null;
            for (var planeIndex = 0; planeIndex < cutView.ClippingPlaneCount; ++planeIndex)
            {
                m_bodyV = 0;
                m_bodyN = 0;
                var currentPartMesh = planeIndex == 0 ? partData.GetMesh() : nextPartMesh;
                nextPartMesh = new PartMesh { PartMeshType = PartMeshType.Generated };
                var plane = cutView.ClippingPlanes.ToList()[planeIndex];
                m_planePoint = plane.PointOnPlane;
                m_planeNormal = new Vector3d(plane.NormalVector);
                m_planeNormal.NormalizeInPlace();
                m_a = m_planeNormal.X;
                m_b = m_planeNormal.Y;
                m_c = m_planeNormal.Z;
                m_d = -m_a * m_planePoint.X - m_b * m_planePoint.Y - m_c * m_planePoint.Z;
                // The plane is moved into the part's local frame. Its normal is treated as a
                // direction: the transformed origin is subtracted so the translation of
                // m_invTransform cancels, and the result is renormalized. The world coefficients
                // set just above are replaced by these local ones before any clipping.
                var origin = m_invTransform.TransformPosition(new Vector3d(0, 0, 0));
                var vector = new Coords3f((float)m_planeNormal.X, (float)m_planeNormal.Y, (float)m_planeNormal.Z);
                var invertedVector = m_invTransform.TransformPosition(new Vector3d(vector.x, vector.y, vector.z)).Subtract(origin);
                invertedVector.NormalizeInPlace();
                var invertedPlanePoint = m_invTransform.TransformPosition(m_planePoint);
                m_a = invertedVector.X;
                m_b = invertedVector.Y;
                m_c = invertedVector.Z;
                m_d = -m_a * invertedPlanePoint.X - m_b * invertedPlanePoint.Y - m_c * invertedPlanePoint.Z;
                for (var faceIndex = 0; faceIndex < currentPartMesh.FaceCount; ++faceIndex)
                {
                    var face = currentPartMesh.GetFace(faceIndex);
                    var copyOfFace = new TriStripFace
                    {
                        HasColorAttribute = face.HasColorAttribute
                    };
                    // An occurrence override color wins over the face's own color and forces a
                    // color attribute onto every copied face.
                    if (partOccurrence.OverrideColor != null)
                    {
                        copyOfFace.Color = partOccurrence.OverrideColor;
                        copyOfFace.HasColorAttribute = true;
                    }
                    else if (copyOfFace.HasColorAttribute)
                        copyOfFace.Color = face.Color;
                    // Face ids are kept; AttachGdtsToSectionPlanes relies on this to find faces in
                    // the new part.
                    copyOfFace.FacePid = face.FacePid;
                    if (face.StripData.Count > 0)
                    {
                        BuildPart(nextPartMesh, copyOfFace, face, currentPartMesh);
                        // Faces clipped away entirely are not added.
                        CheckAndAddFace(copyOfFace, nextPartMesh);
                    }
                }
            }
            // Runs after the last plane and appends one cap face per plane to the final mesh;
            // m_bodyV and m_bodyN continue from the clipped mesh's counts.
            foreach (var polys in capOutData)
                CreatePartGeomForHeavyWeightCap(partOccurrence, nextPartMesh, capColor, usePartOccurrenceColor, polys, new Coords3f((float)polys.planeNormal.X, (float)polys.planeNormal.Y, (float)polys.planeNormal.Z));
            // The inner call turns the mesh into PrimitiveFaces, and the outer call rebuilds a
            // PartMesh from them after compression.
            nextPartMesh = CreateCapPartForHeavyWeightCap(CreateCapPartForHeavyWeightCap(nextPartMesh));
            return nextPartMesh;
        }

        /// <summary>
        /// Adds the face to the mesh only when at least one of its strips has a vertex.
        /// </summary>
        private static void CheckAndAddFace(TriStripFace meshDestination, PartMesh face)
        {
            if (meshDestination.StripData.Count > 0)
            {
                if (meshDestination.StripData.Any(n => n.vertexList.Count > 0))
                    face.AddFace(meshDestination);
            }
        }

        /// <summary>
        /// Writes one vertex and normal into the next free slot; ClipPolygon has four slots, which
        /// a triangle clipped by one plane never exceeds.
        /// </summary>
        private void AssignClipPolygonValue(ClipPolygon poly, double v1, double v2, double v3, double v4, double v5, double v6)
        {
            poly.cord[poly.cordNum][0] = v1;
            poly.cord[poly.cordNum][1] = v2;
            poly.cord[poly.cordNum][2] = v3;
            poly.normal[poly.cordNum][0] = v4;
            poly.normal[poly.cordNum][1] = v5;
            poly.normal[poly.cordNum][2] = v6;
            ++poly.cordNum;
        }

        /// <summary>
        /// Turns the clipped polygon into triangles. Three vertices give one triangle, four give
        /// (0, 1, 2) and (0, 2, 3), and any other count gives none, as when the whole triangle lies
        /// beyond the plane.
        /// </summary>
        private void AssignTriangle(List<TriangleOutput> list, ClipPolygon poly)
        {
            if (poly.cordNum == 3)
            {
                var tri = new TriangleOutput();
                for (var i = 0; i < 3; ++i)
                {
                    tri.coord[i].x = (float)poly.cord[i][0];
                    tri.coord[i].y = (float)poly.cord[i][1];
                    tri.coord[i].z = (float)poly.cord[i][2];
                    tri.normal[i].x = (float)poly.normal[i][0];
                    tri.normal[i].y = (float)poly.normal[i][1];
                    tri.normal[i].z = (float)poly.normal[i][2];
                }
                list.Add(tri);
            }
            else if (poly.cordNum == 4)
            {
                var tri = new TriangleOutput();
                var tri2 = new TriangleOutput();
                var ind = 0;
                var ind2 = 0;
                for (var i = 0; i < 3; ++i)
                {
                    tri.coord[i].x = (float)poly.cord[ind][0];
                    tri.coord[i].y = (float)poly.cord[ind][1];
                    tri.coord[i].z = (float)poly.cord[ind][2];
                    tri.normal[i].x = (float)poly.normal[ind][0];
                    tri.normal[i].y = (float)poly.normal[ind][1];
                    tri.normal[i].z = (float)poly.normal[ind][2];

                    tri2.coord[i].x = (float)poly.cord[ind2][0];
                    tri2.coord[i].y = (float)poly.cord[ind2][1];
                    tri2.coord[i].z = (float)poly.cord[ind2][2];
                    tri2.normal[i].x = (float)poly.normal[ind2][0];
                    tri2.normal[i].y = (float)poly.normal[ind2][1];
                    tri2.normal[i].z = (float)poly.normal[ind2][2];
                    ++ind;
                    // ind2 walks 0, 2, 3, so tri2 takes vertices 0, 2 and 3 while tri takes 0, 1
                    // and 2.
                    ind2 = ind2 == 0 ? 2 : 3;
                }
                list.Add(tri);
                list.Add(tri2);
            }
        }

        /// <summary>
        /// Clips one triangle against the current plane, keeping the part on the negative side or
        /// within s_ClipTolerance of the plane. Edges are walked as (2,0), (0,1), (1,2). A crossing
        /// point is emitted when an edge goes strictly from one side to the other, then the end
        /// vertex is kept if it is not beyond the plane. At most four vertices result.
        /// </summary>
        private List<TriangleOutput> ClipCapTriangles(TriangleInput triangulatedData)
        {
            var poly = new ClipPolygon();

            var coords = new Coords3f[3];
            coords[0] = triangulatedData.coord[0];
            coords[1] = triangulatedData.coord[1];
            coords[2] = triangulatedData.coord[2];

            var normal = new Coords3f[3];
            normal[0] = triangulatedData.normal[0];
            normal[1] = triangulatedData.normal[1];
            normal[2] = triangulatedData.normal[2];

            var vertices = new Vector3d[3];
            vertices[0] = new Vector3d(coords[0].x, coords[0].y, coords[0].z);
            vertices[1] = new Vector3d(coords[1].x, coords[1].y, coords[1].z);
            vertices[2] = new Vector3d(coords[2].x, coords[2].y, coords[2].z);
            var evaluate = new double[3];
            evaluate[0] = Evaluate(vertices[0]);
            evaluate[1] = Evaluate(vertices[1]);
            evaluate[2] = Evaluate(vertices[2]);

            poly.cordNum = 0;

            double x1 = coords[2].x;
            double y1 = coords[2].y;
            double z1 = coords[2].z;
            double u1 = normal[2].x;
            double v1 = normal[2].y;
            double w1 = normal[2].z;
            double e1 = evaluate[2];

            for (var i = 0; i < 3; ++i)
            {
                double x2 = coords[i].x;
                double y2 = coords[i].y;
                double z2 = coords[i].z;
                double u2 = normal[i].x;
                double v2 = normal[i].y;
                double w2 = normal[i].z;
                double e2 = evaluate[i];
                // An edge with one end inside the tolerance band creates no crossing point; the
                // on-plane end is kept instead.
                if ((e1 < -s_ClipTolerance && e2 > s_ClipTolerance) || (e1 > s_ClipTolerance && e2 < -s_ClipTolerance))
                {
                    var dx = x2 - x1;
                    var dy = y2 - y1;
                    var dz = z2 - z1;
                    var f1 = m_a * x1 + m_b * y1 + m_c * z1;
                    var f2 = m_a * dx + m_b * dy + m_c * dz;
                    // t solves a*(x1 + t*dx) + b*(y1 + t*dy) + c*(z1 + t*dz) + d = 0. For plane z
                    // = 0, p1 = (0, 0, -1) and p2 = (0, 0, 3), f1 = -1, f2 = 4, t = 0.25 and the
                    // crossing is (0, 0, 0). f2 is not zero here because the ends lie on opposite
                    // sides.
                    var t = (-m_d - f1) / f2;
                    var xT = x1 + t * dx;
                    var yT = y1 + t * dy;
                    var zT = z1 + t * dz;
                    // r recovers the fraction along the edge from the first non-zero delta, 0.25
                    // in the example above, and blends the two normals with it.
                    var r = (dx != 0 ? (xT - x1) / dx : (dy != 0 ? (yT - y1) / dy : (zT - z1) / dz));
                    var uT = u1 + (u2 - u1) * r;
                    var vT = v1 + (v2 - v1) * r;
                    var wT = w1 + (w2 - w1) * r;
                    AssignClipPolygonValue(poly, xT, yT, zT, uT, vT, wT);
                }
                // Both branches keep the end vertex; together they keep every vertex that is not
                // strictly beyond the plane.
                if (System.Math.Abs(e2) <= s_ClipTolerance)
                {
                    AssignClipPolygonValue(poly, x2, y2, z2, u2, v2, w2);
                }
                else if (e2 < -s_ClipTolerance)
                {
                    AssignClipPolygonValue(poly, x2, y2, z2, u2, v2, w2);
                }
                x1 = x2;
                y1 = y2;
                z1 = z2;
                u1 = u2;
                v1 = v2;
                w1 = w2;
                e1 = e2;
            }
            var triangles = new List<TriangleOutput>();
            AssignTriangle(triangles, poly);
            return triangles;
        }

        /// <summary>
        /// Expands each strip of the face into triangles, clips each against the current plane, and
        /// appends the survivors to nextPartMesh as separate three-vertex strips with their own
        /// positions and normals. Strips of two or fewer vertices are skipped.
        /// </summary>
        private void BuildPart(PartMesh nextPartMesh, TriStripFace facePart, TriStripFace tessellationData, PartMesh partData)
        {
            for (var i = 0; i < tessellationData.StripData.Count; ++i)
            {
                var strip = tessellationData.StripData[i];
                if (strip.vertexList.Count <= 2) continue;

                var slot0 = 0;
                var slot1 = 1;
                var slot2 = 2;

                // A 3-slot ring buffer holds the strip's last three vertices. slot0, slot1 and
                // slot2 rotate by one each step.
                var window = new int[3];
                window[slot0] = strip.vertexList[0];
                window[slot1] = strip.vertexList[1];

                // Strip winding alternates. For strip [v0, v1, v2, v3] the triangles are (v0, v1,
                // v2) and then (v2, v1, v3), so every triangle keeps the same facing.
                var evenTriangle = true;

                for (var j = 2; j < strip.vertexList.Count; ++j)
                {
                    window[slot2] = strip.vertexList[j];

                    int firstSlot, secondSlot;

                    if (evenTriangle)
                    {
                        firstSlot = slot0;
                        secondSlot = slot1;
                        evenTriangle = false;
                    }
                    else
                    {
                        firstSlot = slot1;
                        secondSlot = slot0;
                        evenTriangle = true;
                    }

                    var id1 = window[firstSlot];
                    var id2 = window[secondSlot];
                    var id3 = window[slot2];

                    var triangleInput = new TriangleInput();
                    // Strip entries are vertex ids, mapped to positions and normals through the
                    // mesh's Vertex2PositionMap and Vertex2NormalMap.
                    triangleInput.coord[0] = partData.PositionList[partData.Vertex2PositionMap[id1]];
                    triangleInput.coord[1] = partData.PositionList[partData.Vertex2PositionMap[id2]];
                    triangleInput.coord[2] = partData.PositionList[partData.Vertex2PositionMap[id3]];
                    triangleInput.normal[0] = partData.NormalList[partData.Vertex2NormalMap[id1]];
                    triangleInput.normal[1] = partData.NormalList[partData.Vertex2NormalMap[id2]];
                    triangleInput.normal[2] = partData.NormalList[partData.Vertex2NormalMap[id3]];
                    var triangulatedList = ClipCapTriangles(triangleInput);
                    foreach (var triangle in triangulatedList)
                    {
                        for (var l = 0; l < 3; ++l)
                        {
                            nextPartMesh.PositionList.Add(triangle.coord[l]);
                            // Indices come from m_bodyV, which matches the position count of
                            // nextPartMesh because the counters were reset when that mesh was
                            // created.
                            nextPartMesh.Vertex2PositionMap.Add(m_bodyV++);
                        }
                        for (var l = 0; l < 3; ++l)
                        {
                            nextPartMesh.NormalList.Add(triangle.normal[l]);
                            nextPartMesh.Vertex2NormalMap.Add(m_bodyN++);
                        }
                        var s = new TriStrip();
                        s.vertexList.Add(m_bodyV - 3);
                        s.vertexList.Add(m_bodyV - 2);
                        s.vertexList.Add(m_bodyV - 1);
                        facePart.StripData.Add(s);
                    }
                    // Rotating the slots makes the next vertex overwrite the oldest one.
                    slot0 = slot0 == 2 ? 0 : slot0 + 1;
                    slot1 = slot1 == 2 ? 0 : slot1 + 1;
                    slot2 = slot2 == 2 ? 0 : slot2 + 1;
                }
            }
        }

        /// <summary>
        /// Performs the same strip expansion as above, without clipping. Each triangle's three
        /// positions and normals go into the face's Primitives under one Triangle group per strip,
        /// with indices pointing at the vertices just added.
        /// </summary>
        private void BuildPart(PrimitiveFace face, TriStripFace tessellationData, PartMesh partMesh)
        {
            var primitives = face.Primitives;
            for (var i = 0; i < tessellationData.StripData.Count; ++i)
            {
                var strip = tessellationData.StripData[i];
                if (strip.vertexList.Count > 2)
                {
                    var primitiveGroup = new PrimitiveGroup(PrimitiveType.Triangle);
                    primitives.AddPrimitiveGroup(primitiveGroup);
                    var vertexIndexData = new List<int>();
                    primitives.AddVertexIndexList(primitiveGroup, vertexIndexData);

                    var slot0 = 0;
                    var slot1 = 1;
                    var slot2 = 2;

                    var window = new int[3];
                    window[slot0] = strip.vertexList[0];
                    window[slot1] = strip.vertexList[1];

                    var evenTriangle = true;

                    for (var j = 2; j < strip.vertexList.Count; ++j)
                    {
                        window[slot2] = strip.vertexList[j];

                        int firstSlot, secondSlot;

                        if (evenTriangle)
                        {
                            firstSlot = slot0;
                            secondSlot = slot1;
                            evenTriangle = false;
                        }
                        else
                        {
                            firstSlot = slot1;
                            secondSlot = slot0;
                            evenTriangle = true;
                        }

                        var id1 = window[firstSlot];
                        var id2 = window[secondSlot];
                        var id3 = window[slot2];

                        primitives.AddVertex(partMesh.PositionList[partMesh.Vertex2PositionMap[id1]]);
                        primitives.AddVertex(partMesh.PositionList[partMesh.Vertex2PositionMap[id2]]);
                        primitives.AddVertex(partMesh.PositionList[partMesh.Vertex2PositionMap[id3]]);
                        primitives.AddNormal(partMesh.NormalList[partMesh.Vertex2NormalMap[id1]]);
                        primitives.AddNormal(partMesh.NormalList[partMesh.Vertex2NormalMap[id2]]);
                        primitives.AddNormal(partMesh.NormalList[partMesh.Vertex2NormalMap[id3]]);

                        vertexIndexData.Add(primitives.VertexCount - 3);
                        vertexIndexData.Add(primitives.VertexCount - 2);
                        vertexIndexData.Add(primitives.VertexCount - 1);

                        slot0 = slot0 == 2 ? 0 : slot0 + 1;
                        slot1 = slot1 == 2 ? 0 : slot1 + 1;
                        slot2 = slot2 == 2 ? 0 : slot2 + 1;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the override color first, else the part's dominant color. Channels in 0..1 are
        /// scaled to 0..255 and truncated, so 0.5 becomes 127; alpha is always 255.
        /// </summary>
        private Color GetOccurrenceMaterialColor(ICadPartOccurrence partOccurrence)
        {
            if (partOccurrence.OverrideColor != null)
            {
                var overrideColor = partOccurrence.OverrideColor;
                return Color.FromArgb(255, (int)(overrideColor.R * 255f), (int)(overrideColor.G * 255f), (int)(overrideColor.B * 255f));
            }
            var dominantColor = partOccurrence.ReferencedPart.DominantColor;
            return Color.FromArgb(255, (int)(dominantColor.R * 255f), (int)(dominantColor.G * 255f), (int)(dominantColor.B * 255f));
        }

        /// <summary>
        /// Adds one face for a plane's cap triangles to partMesh. Corners are moved into the part's
        /// local frame with m_invTransform, and each corner gets the plane normal, turned into that
        /// frame as a direction. Each triangle becomes its own three-vertex strip. A cap with no
        /// triangles adds no face, yet still takes an id from m_nextPid.
        /// </summary>
        private void CreatePartGeomForHeavyWeightCap(ICadPartOccurrence partOccurrence, PartMesh partMesh, Color capColor, bool usePartOccurrenceColor, CapOutData capOutData, Coords3f planeNormal)
        {
            // The occurrence color replaces capColor on each call, so every cap face of the part
            // gets the same color.
            if (usePartOccurrenceColor)
                capColor = GetOccurrenceMaterialColor(partOccurrence);
            var capFace = new TriStripFace
            {
                HasColorAttribute = true,
                Color = new Color4f(capColor.R / 255f, capColor.G / 255f, capColor.B / 255f),
                FacePid = (int)m_nextPid++
            };
            var origin = m_invTransform.TransformPosition(new Vector3d(0, 0, 0));
            var localNormal = m_invTransform.TransformPosition(new Vector3d(planeNormal.x, planeNormal.y, planeNormal.z)).Subtract(origin);
            localNormal.NormalizeInPlace();
            var normal = new Coords3f(localNormal);
            for (var i = 0; i < capOutData.triangleCoords.Count; i += 3)
            {
                for (var k = 0; k < 3; ++k)
                {
                    var corner = new Coords3f(capOutData.triangleCoords[i + k]);
                    var localCorner = m_invTransform.TransformPosition(new Vector3d(corner.x, corner.y, corner.z));
                    corner.x = (float)localCorner.X;
                    corner.y = (float)localCorner.Y;
                    corner.z = (float)localCorner.Z;
                    partMesh.PositionList.Add(corner);
                    partMesh.Vertex2PositionMap.Add(m_bodyV++);
                    partMesh.NormalList.Add(normal);
                    partMesh.Vertex2NormalMap.Add(m_bodyN++);
                }
                var strip = new TriStrip();
                strip.vertexList.Add(m_bodyV - 3);
                strip.vertexList.Add(m_bodyV - 2);
                strip.vertexList.Add(m_bodyV - 1);
                capFace.StripData.Add(strip);
            }
            CheckAndAddFace(capFace, partMesh);
        }

        /// <summary>
        /// Three corners and three normals of one triangle handed to ClipCapTriangles;
        /// TriangleOutput below has the same shape for the results.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private class TriangleInput
        {
            public readonly Coords3f[] coord = new Coords3f[3];
            public readonly Coords3f[] normal = new Coords3f[3];
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        private class TriangleOutput
        {
            public readonly Coords3f[] coord = new Coords3f[3];
            public Coords3f[] normal = new Coords3f[3];
        }

        /// <summary>
        /// Polygon being built by ClipCapTriangles: up to four corners with normals, with cordNum
        /// counting those filled.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private class ClipPolygon
        {
            public int cordNum;
            public readonly double[][] cord = new double[4][];
            public readonly double[][] normal = new double[4][];

            public ClipPolygon()
            {
                for (var i = 0; i < 4; ++i)
                {
                    cord[i] = new double[3];
                    normal[i] = new double[3];
                }
            }
        }

        /// <summary>
        /// Builds one TriangleList group in capColor, with one vertex per triangle coordinate
        /// carrying the plane normal and indices 0, 1, 2 and so on. Each vertex is moved by -(1e-5
        /// + m_boundsExpansion) along the normal: -1e-5 on pass 0 and -8e-6 on pass 1. With that
        /// pass's plane shifted +2e-6, every pass leaves the cap 1e-5 against the normal from the
        /// unshifted plane.
        /// </summary>
        private Framework.Primitives.Primitives CreateCapPartForLightWeightCap(CapOutData capInData, Color capColor)
        {
            var primitives = new Framework.Primitives.Primitives();
            primitives.ObjectType = ObjectType.Face;
            var primitiveGroup = new PrimitiveGroup(PrimitiveType.TriangleList, new Color4f(capColor.R / 255f, capColor.G / 255f, capColor.B / 255f));
            primitives.AddPrimitiveGroup(primitiveGroup);
            var vertexIndexData = new List<int>();
            primitives.AddVertexIndexList(primitiveGroup, vertexIndexData);
            var normal = new Coords3f((float)m_planeNormal.X, (float)m_planeNormal.Y, (float)m_planeNormal.Z);
            foreach (var triangleCoord in capInData.triangleCoords)
            {
                vertexIndexData.Add(primitives.VertexCount);
                primitives.AddNormal(normal);
                var triangleVector = new Vector3d(triangleCoord);
                triangleVector = triangleVector.ScaleAndAdd(m_planeNormal, -(0.00001 + m_boundsExpansion));
                primitives.AddVertex(new Coords3f(triangleVector));
            }
            primitives.Compress();
            return primitives;
        }

        /// <summary>
        /// Copies each face's id and color into a PrimitiveFace and its strips into triangle
        /// Primitives; faces with no strips are kept but stay empty.
        /// </summary>
        private PrimitivePart CreateCapPartForHeavyWeightCap(PartMesh part)
        {
            var primitiveData = new PrimitivePart();
            for (var i = 0; i < part.FaceCount; ++i)
            {
                var face = part.GetFace(i);
                var newFace = new PrimitiveFace
                {
                    HasColorAttribute = face.HasColorAttribute
                };
                if (newFace.HasColorAttribute)
                    newFace.Color = face.Color;
                newFace.FacePid = face.FacePid;
                primitiveData.AddFace(newFace);
                if (face.StripData.Count > 0)
                    BuildPart(newFace, face, part);
            }
            return primitiveData;
        }

        /// <summary>
        /// Rebuilds a PartMesh from the PrimitiveFaces after compressing each one. Each face's
        /// vertices are appended after those of earlier faces, with one normal per vertex: the mean
        /// of all normals its indices refer to. Each primitive group becomes one TriStrip of the
        /// compressed vertex indices, shifted by the face's start offset.
        /// </summary>
        private PartMesh CreateCapPartForHeavyWeightCap(PrimitivePart primitiveData)
        {
            var partData = new PartMesh();
            partData.PartMeshType = PartMeshType.Generated;

            m_bodyV = 0;
            foreach (var pf in primitiveData.Faces)
                pf.Primitives.Compress();

            foreach (var face in primitiveData.Faces)
            {
                var meshDestination = new TriStripFace
                {
                    HasColorAttribute = face.HasColorAttribute
                };
                if (meshDestination.HasColorAttribute)
                    meshDestination.Color = face.Color;
                meshDestination.FacePid = face.FacePid;
                partData.AddFace(meshDestination);
                var primitives = face.Primitives;
                // Offset of this face's first vertex in the shared lists; its local vertex j lands
                // at startPositionIndex + j, for example 102 for j = 2 when earlier faces hold 100
                // positions.
                var startPositionIndex = partData.PositionList.Count;

                var normalAveraging = new NormalAveraging();

                foreach (var primitiveGroup in primitives.PrimitiveGroups)
                {
                    foreach (var vertexIndices in primitiveGroup.VertexIndexData)
                    {
                        // Index lists are read in pairs, with the first entry used as a normal
                        // index and the second as a vertex index.
                        for (var j = 0; j < vertexIndices.Count; j += 2)
                        {
                            var normal = primitives.GetNormal(vertexIndices[j]).ToCoords3f();
                            var vertexIndex = vertexIndices[j + 1];
                            normalAveraging.AddNormal(vertexIndex, normal);
                        }
                    }
                }

                for (var j = 0; j < primitives.VertexCount; ++j)
                {
                    var vertex = primitives.GetVertex(j).ToCoords3f();
                    partData.PositionList.Add(vertex);
                    var normal = normalAveraging.AveragedNormal(j);
                    partData.NormalList.Add(normal);
                    // Position and normal use the same index, so both maps point at slot
                    // startPositionIndex + j.
                    partData.Vertex2NormalMap.Add(j + startPositionIndex);
                    partData.Vertex2PositionMap.Add(j + startPositionIndex);
                }

                foreach (var primitiveGroup in primitives.PrimitiveGroups)
                {
                    var tristrip = new TriStrip();
                    foreach (var vertexIndices in primitiveGroup.VertexIndexData)
                    {
                        for (var j = 0; j < vertexIndices.Count; j += 2)
                        {
                            tristrip.vertexList.Add(vertexIndices[j + 1] + startPositionIndex);
                        }
                    }
                    meshDestination.StripData.Add(tristrip);
                }
            }
            return partData;
        }

        /// <summary>
        /// Collects the normals met for each vertex index and returns their normalized mean.
        /// </summary>
        private class NormalAveraging
        {
            public Dictionary<int, List<Coords3f>> m_pointNormals = new Dictionary<int, List<Coords3f>>();

            public void AddNormal(int vertexIndex, Coords3f normal)
            {
                if (m_pointNormals.ContainsKey(vertexIndex))
                {
                    m_pointNormals[vertexIndex].Add(normal);
                }
                else
                {
                    var list = new List<Coords3f> { normal };
                    m_pointNormals.Add(vertexIndex, list);
                }
            }

            public Coords3f AveragedNormal(int p)
            {
                return ComputeAveragedNormal(p);
            }

            /// <summary>
            /// Every vertex index asked for must have received at least one normal through
            /// AddNormal, because the dictionary indexer throws for an unknown key. A single normal
            /// is returned as is; several are averaged and normalized, so (1, 0, 0) and (0, 1, 0)
            /// give about (0.707, 0.707, 0).
            /// </summary>
            private Coords3f ComputeAveragedNormal(int p)
            {
                if (m_pointNormals[p].Count == 1)
                    return m_pointNormals[p][0];

                var listOfNormals = m_pointNormals[p];
                var count = m_pointNormals[p].Count;

                var averagedNormal = new Coords3f(0, 0, 0);

                for (var i = 0; i < count; ++i)
                {
                    averagedNormal.x += listOfNormals[i].x;
                    averagedNormal.y += listOfNormals[i].y;
                    averagedNormal.z += listOfNormals[i].z;
                }

                averagedNormal.x /= count;
                averagedNormal.y /= count;
                averagedNormal.z /= count;

                var normalVector = new Vector3d(averagedNormal.x, averagedNormal.y, averagedNormal.z);
                normalVector.NormalizeInPlace();

                return new Coords3f(normalVector);
            }
        }

        /// <summary>
        /// Signed distance from the current plane when (m_a, m_b, m_c) is a unit normal: positive
        /// on the side the normal points to, negative on the other.
        /// </summary>
        private double Evaluate(Vector3d p)
        {
            return m_a * p.X + m_b * p.Y + m_c * p.Z + m_d;
        }

        /// <summary>
        /// Hands the polygons to the managed tessellator and returns its triangles; callers read
        /// triangleCoords as consecutive triples.
        /// </summary>
        private CapOutData ClipCapsPolygons(CapInData capInData)
        {
            return new SGTessellatorManaged().CapWithOpenGL(capInData);
        }
    }
}
