/*
 * Tests the cap building around CapTool: the cut outlines made by CapPartVersion1 and
 * CapPartVersion2, CompressPoly, DocumentContainsCaps, lightweight caps added to a view as section
 * cap geometry, and heavyweight caps that replace a cut part with a new closed part. Each test
 * builds its document or mesh with TestModel, runs one tool call and reads the result back.
 * Lightweight results are read as compressed triangle lists through CapTriangles, heavyweight ones
 * as strips through StripTriangles. The tests then check summed triangle areas, colours, names and
 * the views' shown entities. Because the cube spans -1 to 1 on each axis, most expected areas are
 * 4 (a 2 by 2 section) or sums of such squares.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Selmevex.Core.Component.Render.Implementation.Toolkits;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility.Loader;
using Selmevex.Core.Framework.Utility.Math;
using Xunit;
using PrimitiveSet = Selmevex.Core.Framework.Primitives.Primitives;
using PrimitiveType = Selmevex.Core.Framework.Primitives.PrimitiveType;

namespace Selmevex.Render.Tests
{
    public class CapTests
    {
        /// <summary>
        /// Shared absolute tolerance of ToleranceComparer and of the cut-normal test that picks out
        /// vertices lying on z = 0.
        /// </summary>
        private const double s_tolerance = 1e-5;

        // Job 1: the cut outline of both versions.

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void CutOutline_CubeAtZ0_IsOneClosedSquareBorderOfArea4(int version)
        {
            // Both versions are used through ICapPart, so one call and one set of assertions cover
            // each.
            ICapPart capPart = version == 1 ? (ICapPart)new CapPartVersion1() : new CapPartVersion2();

            // The cut plane passes through the origin with normal +z; the trailing arguments are
            // the same in every direct call in this file.
            var capInData = capPart.BuildCapPolygonsForCurrentMesh(TestModel.Cube(), new Matrix4x4(), new Vector3d(0, 0, 1), 0, 0, 1, 0);

            // Exactly one polygon is expected: the cube's section is a single closed loop.
            var outline = Assert.Single(capInData.polygons);
            Assert.All(outline, p =>
            {
                // Every outline point must lie on z = 0 and on the square border max(|x|, |y|) =
                // 1.
                Assert.Equal(0.0, p.Z, 9);
                Assert.Equal(1.0, System.Math.Max(System.Math.Abs(p.X), System.Math.Abs(p.Y)), 9);
            });
            // The absolute value is taken, so either winding direction passes; 4 is the area of
            // the 2 by 2 section.
            Assert.Equal(4.0, System.Math.Abs(ShoelaceAreaXY(outline)), 6);
        }

        [Fact]
        public void CutOutline_Version1_TwoSegmentsNearACorner_FollowsTheStraighterFartherOne()
        {
            // Each triangle (p, -1), (p, 1), (2q - p, 1) is cut by z = 0 in the segment p to q, in
            // this order. The unit square's side from (1, 0) on starts 5e-5 away; a stray segment
            // that turns back starts 4.5e-5 away and is scanned after it.
            var segments = new double[][]
            {
                new[] { 0, 0, 1, 0.0 }, new[] { 1, 5e-5, 1, 1 }, new[] { 1 - 4.5e-5, 0, 0.5, -0.3 },
                new[] { 1, 1, 0, 1.0 }, new[] { 0, 1, 0, 0.0 },
            };
            // All segments go into one face with FacePid 1, so the cutter has to chain separate
            // triangles into one outline.
            var mesh = new PartMesh { PartMeshType = PartMeshType.BRep };
            var face = new TriStripFace { FacePid = 1 };
            foreach (var s in segments)
            {
                var strip = new TriStrip();
                // The plane z = 0 cuts the edge from (p, -1) to (p, 1) at p, and the edge from (p,
                // -1) to (2q - p, 1) at its midpoint q. For example, segment {0, 0, 1, 0} gives
                // corner (2, 0, 1), and the midpoint of (0, 0, -1) and (2, 0, 1) is (1, 0, 0).
                foreach (var corner in new[] { new Vector3d(s[0], s[1], -1), new Vector3d(s[0], s[1], 1), new Vector3d(2 * s[2] - s[0], 2 * s[3] - s[1], 1) })
                {
                    // Each corner gets a new vertex index, a map entry and a position of its own,
                    // so no vertex is shared between triangles.
                    strip.vertexList.Add(mesh.Vertex2PositionMap.Count);
                    mesh.Vertex2PositionMap.Add(mesh.PositionList.Count);
                    mesh.PositionList.Add(new Coords3f(corner));
                }
                face.StripData.Add(strip);
            }
            mesh.AddFace(face);

            var capInData = new CapPartVersion1().BuildCapPolygonsForCurrentMesh(mesh, new Matrix4x4(), new Vector3d(0, 0, 1), 0, 0, 1, 0);

            // An area of exactly 1 shows that the chain closed the unit square; a loop that took
            // the stray segment toward (0.5, -0.3) would enclose a different area.
            Assert.Equal(1.0, System.Math.Abs(ShoelaceAreaXY(Assert.Single(capInData.polygons))), 6);
        }

        [Fact]
        public void CutOutline_DirectedEdgeUsedTwice_Version2GivesNullAndCapToolFallsBackToVersion1()
        {
            // The document holds one cube part placed by one instance; a second mesh is then set
            // on that part below.
            var document = TestModel.CubeDocument(out var part, out var instance);
            var doubled = TestModel.Cube();
            // The x = +1 face crosses z = 0; given twice, each of its directed edges is used twice.
            doubled.AddFace(doubled.GetFace(2));
            // The final flag is true here, as in the other tests that expect a cut; the test that
            // sets it false expects the part to stay uncut.
            part.SetMesh("doubled", doubled, new MeshControls(), 7, true);
            TestModel.AddView(document, "Cut", instance, TestModel.Plane(0, 0, 0, 0, 0, 1));
            // The second constructor flag is true, as in the test-mode test, so the result is read
            // from GetViewCapList and not from view geometry.
            var tool = new CapTool(false, true);

            // Version 2 is called directly on the same doubled mesh, to show that it returns null.
            var version2 = new CapPartVersion2().BuildCapPolygonsForCurrentMesh(doubled, new Matrix4x4(), new Vector3d(0, 0, 1), 0, 0, 1, 0);
            tool.AddLightWeightViewCaps(document, Color.Red, false, true, new ProgressTracker());

            Assert.Null(version2);
            var partCap = Assert.Single(Assert.Single(tool.GetViewCapList()).partCapList);
            // The tool still yields one part cap whose area is the single 2 by 2 section, even
            // though version 2 gave no outline.
            Assert.Equal(4.0, TriangleArea(CapTriangles(partCap.primitives)), 4);
        }

        // Job 2: CompressPoly.

        [Fact]
        public void CompressPoly_MergesPointsWithinFloatPrecisionAndDropsPolygonsBelowThreePoints()
        {
            // In the first polygon, (1, 0, 0) and (1 + 1e-9, 0, 0) merge, leaving three points. In
            // the second, the same pair merges and only two points are left, so that polygon is
            // dropped.
            var polygons = new List<List<Vector3d>>
            {
                new List<Vector3d> { new Vector3d(0, 0, 0), new Vector3d(1, 0, 0), new Vector3d(1 + 1e-9, 0, 0), new Vector3d(1, 1, 0) },
                new List<Vector3d> { new Vector3d(0, 0, 5), new Vector3d(1, 0, 5), new Vector3d(1 + 1e-9, 0, 5) },
            };

            var compressed = new CapTool(false, false).CompressPoly(polygons);

            var polygon = Assert.Single(compressed);
            // The surviving polygon is (0, 0), (1, 0), (1, 1): the merged point keeps the value 1.
            Assert.Equal(new[] { 0.0, 1.0, 1.0 }, polygon.Select(p => p.X));
            Assert.Equal(new[] { 0.0, 0.0, 1.0 }, polygon.Select(p => p.Y));
        }

        // Job 3: DocumentContainsCaps.

        [Fact]
        public void DocumentContainsCaps_TrueOnlyOnceAViewHasAClippingPlane()
        {
            // The view named Full has no clipping plane.
            var document = TestModel.CubeDocument(out _, out var instance);
            TestModel.AddView(document, "Full", instance);
            var tool = new CapTool(false, false);

            // The check runs before the cut view is added, so only the plane-less view is seen at
            // that time.
            var withoutPlanes = tool.DocumentContainsCaps(document);
            TestModel.AddView(document, "Cut", instance, TestModel.Plane(0, 0, 0, 0, 0, 1));

            Assert.False(withoutPlanes);
            // Adding a view with one plane through z = 0 turns the answer to true.
            Assert.True(tool.DocumentContainsCaps(document));
        }

        // Job 4: lightweight caps.

        [Fact]
        public void AddLightWeightViewCaps_CubeCutAtZ0_AddsOneRedNamedCapOfArea4JustBelowThePlane()
        {
            var document = TestModel.CubeDocument(out var part, out var instance);
            var view = TestModel.AddView(document, "Cut", instance, TestModel.Plane(0, 0, 0, 0, 0, 1));
            var progress = new ProgressTracker();

            // The third argument is false here, so the colour argument red is used. Compare the
            // colour test, which passes true.
            new CapTool(false, false).AddLightWeightViewCaps(document, Color.Red, false, true, progress);

            // The expected name is made of a prefix, the cap index, the view name and the part
            // name; the published name is the same.
            var cap = Assert.Single(view.SectionCapGeometry);
            Assert.Equal("Selmevex_Cap1_Cut_Cube", cap.Name);
            Assert.Equal("Selmevex_Cap1_Cut_Cube", cap.PublishedName);
            Assert.Equal(502, cap.ActionId);
            // The cap points back to the occurrence of the cut part.
            Assert.Equal(TestModel.OccurrenceOf(part).Id, cap.SectionCapPartOccurrenceId);
            Assert.All(cap.VisualRepresentation.PrimitiveGroups, g => AssertColor(1, 0, 0, g.Color));
            var triangles = CapTriangles(cap.VisualRepresentation);
            Assert.Equal(4.0, TriangleArea(triangles), 4);
            // Each cap vertex sits 1e-5 below z = 0, off the plane itself.
            Assert.All(triangles.SelectMany(t => t), p => Assert.Equal(-1e-5, p.Z, 7));
            // One progress item is registered and finished for this single view and part.
            Assert.Equal(1, progress.ItemCount);
            Assert.Equal(1, progress.FinishedCount);
        }

        [Fact]
        public void AddLightWeightViewCaps_PartWithBody_MergesTheBodyOutlineIntoThePartCap()
        {
            var document = TestModel.CubeDocument(out var part, out var instance);
            var product = document.GetProduct();
            // A body: the same cube moved 3 along x, so its outline does not overlap the part's.
            var bodyMesh = TestModel.Cube();
            // Every position is shifted by 3 along x, so the body spans x = 2 to 4 and its section
            // cannot overlap the part's.
            for (var i = 0; i < bodyMesh.PositionList.Count; ++i)
            {
                var p = bodyMesh.PositionList[i];
                bodyMesh.PositionList[i] = new Coords3f(p.x + 3, p.y, p.z);
            }
            // The body is attached to the part, and the occurrence tree is rebuilt before the view
            // is added.
            var body = (CadBody)product.CreateCadBody();
            body.SetMesh(bodyMesh);
            part.AddBody(body);
            product.RebuildOccurrenceTree();
            var view = TestModel.AddView(document, "Cut", instance, TestModel.Plane(0, 0, 0, 0, 0, 1));

            new CapTool(false, false).AddLightWeightViewCaps(document, Color.Red, false, true, new ProgressTracker());

            var cap = Assert.Single(view.SectionCapGeometry);
            var triangles = CapTriangles(cap.VisualRepresentation);
            // A total of 8 means both 2 by 2 squares are in one cap.
            Assert.Equal(8.0, TriangleArea(triangles), 4);
            // Triangles lying wholly at x > 1.5 belong to the body's square and must make up
            // exactly 4.
            Assert.Equal(4.0, TriangleArea(triangles.Where(t => t.All(c => c.X > 1.5))), 4);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AddLightWeightViewCaps_UsePartOccurrenceColor_TakesOverrideElseDominantColour(bool hasOverride)
        {
            var document = TestModel.CubeDocument(out var part, out var instance);
            var view = TestModel.AddView(document, "Cut", instance, TestModel.Plane(0, 0, 0, 0, 0, 1));
            // Four of six faces green: the dominant colour differs from the (grey) default colour.
            foreach (var face in part.GetMesh().TriStripFaceList.Take(4))
            {
                // The faces carry colour only when the attribute flag is set, so both properties
                // are assigned.
                face.HasColorAttribute = true;
                face.Color = new Color4f(0, 1, 0);
            }
            if (hasOverride)
                TestModel.OccurrenceOf(part).OverrideColor = new Color4f(0, 0, 1);

            // The third argument true makes the cap take the part occurrence's colour instead of
            // red.
            new CapTool(false, false).AddLightWeightViewCaps(document, Color.Red, true, true, new ProgressTracker());

            var cap = Assert.Single(view.SectionCapGeometry);
            // With an override the cap is blue (0, 0, 1); without one it is the green of the four
            // coloured faces.
            Assert.All(cap.VisualRepresentation.PrimitiveGroups, g => AssertColor(0, hasOverride ? 0 : 1, hasOverride ? 1 : 0, g.Color));
        }

        [Fact]
        public void AddLightWeightViewCaps_CapOnlyPrimaryClippingPlane_CapsOnlyThePrimaryPlane()
        {
            var document = TestModel.CubeDocument(out _, out var instance);
            // Two planes: z = 0 and a plane through (0.5, 0, 0) with normal along x.
            var view = TestModel.AddView(document, "Cut", instance, TestModel.Plane(0, 0, 0, 0, 0, 1), TestModel.Plane(0.5, 0, 0, 1, 0, 0));
            // Index 1 selects the second plane, which the x = 0.5 assertion below confirms.
            view.ClippingPlaneInfo = new ClippingPlaneInfo { primaryClippingPlane = 1 };

            // The first constructor flag is true, so only the primary plane is capped.
            new CapTool(true, false).AddLightWeightViewCaps(document, Color.Red, false, true, new ProgressTracker());

            var cap = Assert.Single(view.SectionCapGeometry);
            var triangles = CapTriangles(cap.VisualRepresentation);
            Assert.Equal(4.0, TriangleArea(triangles), 4);
            // The cube's section at x = 0.5 is also 2 by 2; each vertex lies 1e-5 short of the
            // plane.
            Assert.All(triangles.SelectMany(t => t), p => Assert.Equal(0.5 - 1e-5, p.X, 6));
        }

        [Fact]
        public void AddLightWeightViewCaps_TestMode_KeepsCapsInListAndAddsNoGeometry()
        {
            var document = TestModel.CubeDocument(out var part, out var instance);
            var view = TestModel.AddView(document, "Cut", instance, TestModel.Plane(0, 0, 0, 0, 0, 1));
            var tool = new CapTool(false, true);

            tool.AddLightWeightViewCaps(document, Color.Red, false, true, new ProgressTracker());

            // In test mode nothing is added to the view itself.
            Assert.Empty(view.SectionCapGeometry);
            var viewCap = Assert.Single(tool.GetViewCapList());
            // The view cap keeps a reference to the very view object it was built for.
            Assert.Same(view, viewCap.view);
            var partCap = Assert.Single(viewCap.partCapList);
            Assert.Equal(TestModel.OccurrenceOf(part).Id, partCap.partOccurrenceId);
            Assert.Equal(4.0, TriangleArea(CapTriangles(partCap.primitives)), 4);
        }

        [Fact]
        public void DeleteTemporaryLightWeightViewCaps_RemovesTheAddedCapGeometry()
        {
            var document = TestModel.CubeDocument(out _, out var instance);
            var view = TestModel.AddView(document, "Cut", instance, TestModel.Plane(0, 0, 0, 0, 0, 1));
            var tool = new CapTool(false, false);
            // A cap is added first, and its presence is checked, so the removal below is proven to
            // do something.
            tool.AddLightWeightViewCaps(document, Color.Red, false, true, new ProgressTracker());
            Assert.Single(view.SectionCapGeometry);

            tool.DeleteTemporaryLightWeightViewCaps(document);

            Assert.Empty(view.SectionCapGeometry);
        }

        // Job 5: heavyweight caps.

        [Fact]
        public void AddHeavyWeightViewCaps_CubeInTwoPlaneView_BecomesClosedCutPartShownInsteadOfTheCube()
        {
            var document = TestModel.CubeDocument(out var part, out var instance);
            var product = document.GetProduct();
            // The two-plane view shows the cube instance; it is the view that receives the cut
            // part.
            var cut = TestModel.AddView(document, "Cut2", instance, TestModel.Plane(0, 0, 0, 0, 0, 1), TestModel.Plane(0.5, 0, 0, 1, 0, 0));
            // This view shows the whole root assembly and has no planes; it must keep showing the
            // original cube.
            var full = TestModel.AddView(document, "Full", null);
            full.AddEntityToShow(TestModel.Fingerprint(product.RootAssembly.Id));
            // A view with a single plane is also present; it must remain untouched.
            var onePlane = TestModel.AddView(document, "One", instance, TestModel.Plane(0, 0, 0, 0, 0, 1));
            var gdt = new GdtAnnotation();
            // FacePid 2 is the z = -1 face, which survives the cut.
            gdt.AddGdtAssociation(new CoreEntityId(EntityType.CadPart, 2, part.Id));
            product.GdtAnnotations.Add(gdt);

            new CapTool(false, false).AddHeavyWeightViewCaps(document, Color.Red, false, true, new ProgressTracker());

            // The original instance stays, and exactly one new instance is added beside it.
            var newInstance = Assert.Single(product.RootAssembly.Instances, i => i != instance);
            var newPart = newInstance.ReferencedPart;
            Assert.Equal("Cube_Cut2_CHOPPED_PART", newPart.Name);
            Assert.Equal("Cube_Cut2", newPart.PublishedName);
            var mesh = newPart.GetMesh();
            AssertCutBox(mesh);
            // FacePid values above the cube's six faces belong to the new cap faces, one per
            // cutting plane.
            var capFaces = mesh.TriStripFaceList.Where(f => f.FacePid > 6).ToList();
            Assert.Equal(2, capFaces.Count);
            Assert.All(capFaces, f =>
            {
                Assert.True(f.HasColorAttribute);
                AssertColor(1, 0, 0, f.Color);
            });
            // The cut view now shows only the new instance, and its planes are cleared, since the
            // part is already cut.
            Assert.Equal(new IFingerprint[] { TestModel.Fingerprint(-999, newInstance.Id) }, cut.EntitiesToShow);
            Assert.Equal(0, cut.ClippingPlaneCount);
            var fullShown = product.GenerateEvaluatedNamedView(full, null).GetAllVisibleOccurrences().OfType<ICadPartOccurrence>().Select(o => o.Instance);
            // The full view still resolves to the original instance alone.
            Assert.Equal(new[] { instance }, fullShown);
            Assert.Equal(1, onePlane.ClippingPlaneCount);
            // The face-2 association is carried over to the new part with the same entity id.
            Assert.Contains(gdt.GdtAssociations, a => a.EntityType == EntityType.CadPart && a.EntityId == 2 && a.ParentId == newPart.Id);
            Assert.Contains(product.Occurrences, o => o.Instance == newInstance);
        }

        [Theory]
        [InlineData("component")]
        [InlineData("occurrencePath")]
        public void AddHeavyWeightViewCaps_EachFingerprintForm_CutsTheCubeItNames(string form)
        {
            var document = TestModel.CubeDocument(out var part, out var instance);
            var product = document.GetProduct();
            // This view has no instance of its own; each variant adds a fingerprint that names the
            // cube in one form.
            var cut = TestModel.AddView(document, "Cut2", null, TestModel.Plane(0, 0, 0, 0, 0, 1), TestModel.Plane(0.5, 0, 0, 1, 0, 0));
            // One form names the part itself, the other names the root assembly and the instance.
            cut.AddEntityToShow(form == "component" ? TestModel.Fingerprint(-666, part.Id)
                : TestModel.Fingerprint(product.RootAssembly.Id, instance.Id));

            new CapTool(false, false).AddHeavyWeightViewCaps(document, Color.Red, false, true, new ProgressTracker());

            var newInstance = Assert.Single(product.RootAssembly.Instances, i => i != instance);
            Assert.Equal("Cube_Cut2_CHOPPED_PART", newInstance.ReferencedPart.Name);
            AssertCutBox(newInstance.ReferencedPart.GetMesh());
            Assert.Equal(new IFingerprint[] { TestModel.Fingerprint(-999, newInstance.Id) }, cut.EntitiesToShow);
        }

        [Fact]
        public void AddHeavyWeightViewCaps_PartWhollyOnKeptSide_IsNotCutAndStaysShown()
        {
            var document = TestModel.CubeDocument(out _, out var instance);
            var product = document.GetProduct();
            // Planes at z = 2 and x = 2 lie beyond the cube, which spans -1 to 1, so the whole
            // cube stays on one side.
            var view = TestModel.AddView(document, "Cut2", instance, TestModel.Plane(0, 0, 2, 0, 0, 1), TestModel.Plane(2, 0, 0, 1, 0, 0));
            var occurrenceCount = product.Occurrences.Count;

            new CapTool(false, false).AddHeavyWeightViewCaps(document, Color.Red, false, true, new ProgressTracker());

            // No cut part is added: the instance list, the shown entity and the occurrence count
            // are unchanged.
            Assert.Equal(new[] { instance }, product.RootAssembly.Instances);
            Assert.Equal(new IFingerprint[] { TestModel.Fingerprint(-999, instance.Id) }, view.EntitiesToShow);
            Assert.Equal(occurrenceCount, product.Occurrences.Count);
        }

        [Fact]
        public void AddHeavyWeightViewCaps_PartWithoutSharableMesh_IsLeftUncut()
        {
            var document = TestModel.CubeDocument(out var part, out var instance);
            // The final flag is false, and the test expects that no cut happens.
            part.SetMesh("cube", TestModel.Cube(), new MeshControls(), 7, false);
            TestModel.AddView(document, "Cut2", instance, TestModel.Plane(0, 0, 0, 0, 0, 1), TestModel.Plane(0.5, 0, 0, 1, 0, 0));

            new CapTool(false, false).AddHeavyWeightViewCaps(document, Color.Red, false, true, new ProgressTracker());

            Assert.Equal(new[] { instance }, document.GetProduct().RootAssembly.Instances);
        }

        [Fact]
        public void AddHeavyWeightViewCaps_CutPointNormal_BlendsItsEdgesEndNormals()
        {
            var document = TestModel.CubeDocument(out var part, out var instance);
            // Corners at z = -1 carry the normal (1, 0, 0), those at z = 1 the normal (0, 0, 1).
            var cube = TestModel.Cube();
            // Only two normals remain, and each vertex picks one by the sign of its z.
            cube.NormalList.Clear();
            cube.NormalList.Add(new Coords3f(1, 0, 0));
            cube.NormalList.Add(new Coords3f(0, 0, 1));
            for (var v = 0; v < cube.Vertex2NormalMap.Count; ++v)
                cube.Vertex2NormalMap[v] = cube.PositionList[cube.Vertex2PositionMap[v]].z < 0 ? 0 : 1;
            part.SetMesh("cube", cube, new MeshControls(), 7, true);
            // The plane z = 0 cuts the side faces at mid-height; x = 5 misses the cube.
            TestModel.AddView(document, "Cut2", instance, TestModel.Plane(0, 0, 0, 0, 0, 1), TestModel.Plane(5, 0, 0, 1, 0, 0));

            new CapTool(false, false).AddHeavyWeightViewCaps(document, Color.Red, false, true, new ProgressTracker());

            // The new cut part's mesh is taken from the instance that is not the original.
            var mesh = Assert.Single(document.GetProduct().RootAssembly.Instances, i => i != instance).ReferencedPart.GetMesh();
            // Only the original faces (FacePid at most 6) are searched, so cap faces with their
            // own normals are left out.
            var cutNormals = mesh.TriStripFaceList.Where(f => f.FacePid <= 6)
                .SelectMany(f => f.StripData.SelectMany(s => s.vertexList))
                .Where(v => System.Math.Abs(mesh.PositionList[mesh.Vertex2PositionMap[v]].z) < s_tolerance)
                .Select(v => mesh.NormalList[mesh.Vertex2NormalMap[v]]).ToList();
            Assert.NotEmpty(cutNormals);
            // A side edge from z = -1 to z = 1 is cut at its midpoint, so its normals (1, 0, 0)
            // and (0, 0, 1) blend to (1, 0, 1). Normalised, that is (√0.5, 0, √0.5).
            Assert.All(cutNormals, n =>
            {
                var normal = new Vector3d(n.x, n.y, n.z);
                normal.NormalizeInPlace();
                Assert.Equal(new[] { System.Math.Sqrt(0.5), 0, System.Math.Sqrt(0.5) }, new[] { normal.X, normal.Y, normal.Z }, new ToleranceComparer());
            });
        }

        // Helpers.

        /// <summary>
        /// The cube cut by z = 0 and x = 0.5: its box, the area 13 of its triangles read as strips,
        /// and each triangle wound outward (normal away from the box centre).
        /// </summary>
        private static void AssertCutBox(PartMesh mesh)
        {
            // The box that is kept is x in [-1, 0.5], y in [-1, 1], z in [-1, 0].
            var box = mesh.GetBBox();
            Assert.Equal(new[] { -1.0, -1.0, -1.0 }, new[] { box.Min.X, box.Min.Y, box.Min.Z }, new ToleranceComparer());
            Assert.Equal(new[] { 0.5, 1.0, 0.0 }, new[] { box.Max.X, box.Max.Y, box.Max.Z }, new ToleranceComparer());
            var triangles = StripTriangles(mesh);
            // The box measures 1.5 by 2 by 1, so its surface is 2 × (3 + 1.5 + 2) = 13; a missing
            // or doubled face changes this sum.
            Assert.Equal(13.0, TriangleArea(triangles), 4);
            // The centre of the kept box; the box is convex, so each face's outward normal points
            // away from this point.
            var centre = new Vector3d(-0.25, 0, -0.5);
            Assert.All(triangles, t =>
            {
                var normal = t[1].Subtract(t[0]).Cross(t[2].Subtract(t[0]));
                var centroid = new Vector3d((t[0].X + t[1].X + t[2].X) / 3, (t[0].Y + t[1].Y + t[2].Y) / 3, (t[0].Z + t[1].Z + t[2].Z) / 3);
                // A positive dot product means the triangle's normal points away from the centre.
                Assert.True(Dot(normal, centroid.Subtract(centre)) > 0, "A triangle is wound inward.");
            });
        }

        /// <summary>The mesh's triangles as CapTool reads strips, degenerate ones skipped.</summary>
        private static List<Vector3d[]> StripTriangles(PartMesh mesh)
        {
            var triangles = new List<Vector3d[]>();
            foreach (var face in mesh.TriStripFaceList)
            {
                foreach (var strip in face.StripData)
                {
                    for (var k = 0; k + 2 < strip.vertexList.Count; ++k)
                    {
                        // On odd k the first two vertices swap, so strip 0, 1, 2, 3 gives (0, 1,
                        // 2) and then (2, 1, 3), with the same winding.
                        var a = strip.vertexList[k % 2 == 0 ? k : k + 1];
                        var b = strip.vertexList[k % 2 == 0 ? k + 1 : k];
                        var triangle = new[] { a, b, strip.vertexList[k + 2] }.Select(v =>
                        {
                            var p = mesh.PositionList[mesh.Vertex2PositionMap[v]];
                            return new Vector3d(p.x, p.y, p.z);
                        }).ToArray();
                        // Triangles with near-zero area, such as those from repeated strip
                        // vertices, are skipped so they do not affect the winding check.
                        if (Area(triangle) > 1e-12)
                            triangles.Add(triangle);
                    }
                }
            }
            return triangles;
        }

        /// <summary>
        /// The triangles of compressed cap primitives: each list holds pairs (normal index, vertex
        /// index), three pairs a triangle.
        /// </summary>
        private static List<Vector3d[]> CapTriangles(PrimitiveSet primitives)
        {
            var triangles = new List<Vector3d[]>();
            foreach (var group in primitives.PrimitiveGroups)
            {
                // Cap groups must be plain triangle lists; any other type fails here.
                Assert.Equal(PrimitiveType.TriangleList, group.Type);
                foreach (var list in group.VertexIndexData)
                {
                    // Each triangle takes six entries, and the odd offsets 1, 3 and 5 are its
                    // vertex indices; a tail of fewer than six entries is ignored.
                    for (var j = 0; j + 5 < list.Count; j += 6)
                        triangles.Add(new[] { list[j + 1], list[j + 3], list[j + 5] }.Select(v => primitives.GetVertex(v).ToPoint3d()).ToArray());
                }
            }
            return triangles;
        }

        private static double TriangleArea(IEnumerable<Vector3d[]> triangles)
        {
            return triangles.Sum(Area);
        }

        private static double Area(Vector3d[] t)
        {
            // Half the length of the cross product of two edges gives the triangle's area,
            // whatever its orientation in space.
            return 0.5 * t[1].Subtract(t[0]).Cross(t[2].Subtract(t[0])).Length();
        }

        private static double ShoelaceAreaXY(List<Vector3d> polygon)
        {
            // This is the signed shoelace sum over the xy projection, positive for
            // counter-clockwise loops. The modulo closes the loop, and an empty polygon gives 0.
            var sum = 0.0;
            for (var i = 0; i < polygon.Count; ++i)
            {
                var p = polygon[i];
                var q = polygon[(i + 1) % polygon.Count];
                sum += p.X * q.Y - q.X * p.Y;
            }
            return sum / 2;
        }

        private static double Dot(Vector3d a, Vector3d b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        private static void AssertColor(float r, float g, float b, Color4f color)
        {
            // Only R, G and B are compared, and they must match exactly as floats.
            Assert.NotNull(color);
            Assert.Equal(new[] { r, g, b }, new[] { color.R, color.G, color.B });
        }

        /// <summary>
        /// Compares doubles within s_tolerance; Assert.Equal applies it to sequences element by
        /// element.
        /// </summary>
        private class ToleranceComparer : IEqualityComparer<double>
        {
            public bool Equals(double x, double y)
            {
                return System.Math.Abs(x - y) < s_tolerance;
            }

            public int GetHashCode(double obj)
            {
                // All values get the same hash code, so equality is decided by Equals alone.
                return 0;
            }
        }
    }
}
