/*
 * These tests check how ViewImageGenerator and RenderImageGeneratorTool turn named views, process
 * steps and animation sequences into bitmaps, and what state they leave on the render target and
 * on occurrences. Each test first calls FreshTarget to point TestBrowserExternalProcessManager at
 * its own port and make a target there, and only then builds a generator. It then builds a cube
 * document through TestModel and requests images. Assertions read back the bitmap and the target's
 * camera, clipping planes, visible occurrence ids and placement maps. They also read occurrence
 * override colour, opacity and flashing, and the ViewOverrideAppearance notifications raised
 * through DocumentModified. xUnit makes a new instance of the class for each test and disposes it
 * afterwards, so the port saved at construction is put back after every test.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using SceneGraphRenderer;
using Selmevex.Core.Component.Render.Implementation.Toolkits;
using Selmevex.Core.Framework;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Animation;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Toolkits;
using Selmevex.Core.Framework.Utility.CustomEventArgs;
using Selmevex.Core.Framework.Utility.Math;
using Xunit;
using Port = SceneGraphRenderer.TestBrowserExternalProcessManager.BrowserExternalProcessPort;

namespace Selmevex.Render.Tests
{
    /// <summary>
    /// Images of views, process steps and animations, drawn on a fresh stand-in render target a test.
    /// </summary>
    public class ImageTests : IDisposable
    {
        /// <summary>
        /// These are the channels that Generator's "#90EE90" background parses to (0x90 = 144, 0xEE
        /// = 238). AssertFilled compares only red, green and blue, so this colour's alpha plays no
        /// part.
        /// </summary>
        private static readonly Color LightGreen = Color.FromArgb(144, 238, 144);

        /// <summary>
        /// The field initialiser runs when xUnit creates the instance for a test, before
        /// FreshTarget changes the current port, so it holds the port from outside the test.
        /// </summary>
        private readonly Port m_savedPort = TestBrowserExternalProcessManager.CurrentPort;

        public void Dispose()
        {
            // Restoring the port here stops one test's port from reaching later tests or other
            // test classes.
            TestBrowserExternalProcessManager.CurrentPort = m_savedPort;
        }

        [Fact]
        public void GenerateImage_OfNamedView_AppliesTheViewAndDrawsOversampled()
        {
            // Each test passes a different port, so every test draws on its own target and none
            // sees state left by another.
            var target = FreshTarget(4401);
            var document = TestModel.CubeDocument(out var part, out var instance);
            // The instance is moved 10 along x, and the occurrence picks up that transform. The
            // eye and plane assertions below depend on that shift.
            instance.SetTransform(Translation(10, 0, 0));
            var occurrence = TestModel.OccurrenceOf(part);
            var view = TestModel.AddView(document, "Front", instance, TestModel.Plane(0, 0, 0.5, 0, 0, 1));
            view.OwnerComponent = part;
            view.Eye = new Vector3d(0, 0, 5);
            view.RenderMode = RenderMode.Wireframe;
            var enabled = new[] { false, false, true, false, false, true };
            view.ClippingPlaneInfo = new ClippingPlaneInfo { primaryClippingPlane = 2, enabled = enabled };
            // The view's placement, colour and opacity tables are keyed by this fingerprint of the
            // instance. The generator must resolve it to the part's occurrence id on the target.
            var shown = TestModel.Fingerprint(-999, instance.Id);
            var placement = new OccurrencePlacement { Placement = Translation(0, 3, 0), CoordinateSystem = Translation(0, 0, 4) };
            view.Placement.Add(shown, placement);
            var red = new Color4f(1, 0, 0);
            view.ColorOverrides.Add(shown, red);
            view.OpacityOverrides.Add(shown, 0.5f);
            var updates = new List<DocUpdateArgs>();
            // The handler is attached before rendering, so the list also receives the notification
            // raised when the overrides are written onto the occurrence.
            document.DocumentModified += (sender, args) => updates.Add(args);

            using (var generator = Generator(document))
            using (var image = generator.GenerateImage(view))
            {
                // The bitmap comes back at 200 by 150 even though both sides are at most 300 and
                // it is drawn four times larger first.
                AssertFilled(image, 200, 150, LightGreen);
                // The camera and planes are moved by the transform of the owner part's occurrence.
                AssertPoint(10, 0, 5, target.CameraSettings.Eye);
                AssertPoint(10, 0, 0.5, target.ClippingPlanes.Single().PointOnPlane);
                Assert.Equal(RenderMode.Wireframe, target.RenderMode);
                Assert.Equal(2, target.BoxClippingPlaneInfo.primaryClippingPlane);
                Assert.Equal(enabled, Enumerable.Range(0, 6).Select(target.ClippingPlaneIsEnabled));
                Assert.Equal(new[] { occurrence.Id }, target.VisibleOccurrenceIds);
                // Assert.Same requires the view's matrix object itself to reach the target, not an
                // equal copy.
                Assert.Same(placement.Placement, target.Placements[occurrence.Id]);
                Assert.Same(placement.CoordinateSystem, target.CoordinateSystems[occurrence.Id]);
                // The overrides are stored on the occurrence object, not only on the target, which
                // is why a notification for its id is expected below.
                Assert.Same(red, occurrence.ViewOverrideColor);
                Assert.Equal(0.5f, occurrence.QueryViewOverrideOpacity);
                Assert.Contains(updates, u => u.UpdateType == DocUpdateType.ViewOverrideAppearance && u.EntityIds.Contains(occurrence.Id));
            }
        }

        [Fact]
        public void GenerateImage_OfNamedView_LooksItUpByIdInTheViewsThenTheAnimationFrames()
        {
            var target = FreshTarget(4402);
            var document = TestModel.CubeDocument(out _, out var instance);
            // This view is stored in the document's views. The next one exists only as the
            // original view of an animation frame, so the generator can find it only through the
            // registered sequence.
            var stored = TestModel.AddView(document, "Stored", instance);
            stored.Eye = new Vector3d(1, 2, 3);
            var frameView = new NamedView(document) { Eye = new Vector3d(4, 5, 6) };
            var sequence = new EvaluatedAnimationSequence(new AnimationSequenceId(1));
            sequence.Frames.Add(new EvaluatedAnimationFrame { OriginalView = frameView });
            // Registering the sequence with the product is what makes the frame's view reachable
            // by id.
            document.GetProduct().AddAnimation(sequence);

            using (var generator = Generator(document))
            {
                // Copies with the stored views' ids but another camera.
                generator.GenerateImage(StaleCopy(stored)).Dispose();
                // The copy asked for (-7, -7, -7), but the stored view's eye is used, which shows
                // the generator looks the view up by id and ignores the copy's camera.
                AssertPoint(1, 2, 3, target.CameraSettings.Eye);
                // No stored view has this id, so the lookup goes on to the frames of the
                // registered animations and takes the eye (4, 5, 6) from there.
                generator.GenerateImage(StaleCopy(frameView)).Dispose();
                AssertPoint(4, 5, 6, target.CameraSettings.Eye);
            }
        }

        [Fact]
        public void GenerateImage_OfAnotherNamedView_LeavesNothingOfTheViewBefore()
        {
            var target = FreshTarget(4403);
            var document = TestModel.CubeDocument(out var part, out var instance);
            var occurrence = TestModel.OccurrenceOf(part);
            var shown = TestModel.Fingerprint(-999, instance.Id);
            var first = TestModel.AddView(document, "First", instance);
            // The first view sets every kind of per-view state: a placement, colour, opacity and
            // all six clipping flags. The second view must remove each of them.
            first.Placement.Add(shown, new OccurrencePlacement());
            first.ColorOverrides.Add(shown, new Color4f(1, 0, 0));
            first.OpacityOverrides.Add(shown, 0.5f);
            first.ClippingPlaneInfo = new ClippingPlaneInfo { enabled = new[] { true, true, true, true, true, true } };
            // This view has no instance, so it shows nothing and the visible-occurrence list is
            // expected to be empty afterwards.
            var second = TestModel.AddView(document, "Second", null);
            // A placement of an instance that does not exist is skipped.
            second.Placement.Add(TestModel.Fingerprint(-999, 9999), new OccurrencePlacement());

            using (var generator = Generator(document))
            {
                generator.GenerateImage(first).Dispose();
                // Flashing is switched on between the two images to show that applying a view also
                // turns it off.
                occurrence.ViewFlashing = true;
                var updates = new List<DocUpdateArgs>();
                // The handler is attached only after the first image, so the single-notification
                // check counts only what the second view causes.
                document.DocumentModified += (sender, args) => updates.Add(args);

                generator.GenerateImage(second).Dispose();

                Assert.Empty(target.Placements);
                Assert.Empty(target.VisibleOccurrenceIds);
                // The second view sets no ClippingPlaneInfo, so the box information of the first
                // view must be dropped rather than kept.
                Assert.Null(target.BoxClippingPlaneInfo);
                Assert.DoesNotContain(true, Enumerable.Range(0, 6).Select(target.ClippingPlaneIsEnabled));
                Assert.False(occurrence.ViewFlashing);
                Assert.Null(occurrence.ViewOverrideColor);
                Assert.Null(occurrence.QueryViewOverrideOpacity);
                // Colour and opacity were both cleared, but the occurrence is notified once.
                Assert.Single(updates, u => u.UpdateType == DocUpdateType.ViewOverrideAppearance && u.EntityIds.Contains(occurrence.Id));
            }
        }

        [Fact]
        public void GenerateImage_OfViewOfTheRootAssembly_ShowsEveryOccurrenceUnderIt()
        {
            var target = FreshTarget(4413);
            var document = TestModel.CubeDocument(out var part, out _);
            var product = document.GetProduct();
            // A second instance of the same part is placed in the root assembly, so the root has
            // more than one occurrence under it.
            var second = product.CreateCadInstance();
            second.ReferencedEntity = part;
            product.RootAssembly.AddInstance(second);
            part.AddBody(product.CreateCadBody());
            // The occurrence tree is rebuilt so that product.Occurrences includes the new
            // instance's occurrence before the view is drawn.
            product.RebuildOccurrenceTree();
            var view = TestModel.AddView(document, "All", null);
            // The single-argument fingerprint names the root assembly itself, not an instance
            // under it.
            view.AddEntityToShow(TestModel.Fingerprint(product.RootAssembly.Id));

            using (var generator = Generator(document))
            {
                generator.GenerateImage(view).Dispose();
            }

            // The check runs after the generator is disposed, so the visible list is still on the
            // target at that point. Both sides are sorted because only membership is compared, not
            // order.
            Assert.Equal(product.Occurrences.Select(o => o.Id).OrderBy(id => id), target.VisibleOccurrenceIds.OrderBy(id => id));
        }

        [Fact]
        public void GenerateImage_OfCurrentView_IsOrthographicAndShaded()
        {
            var target = FreshTarget(4404);
            // The target starts in wireframe and perspective, so the assertions prove that an
            // image with no view switches both settings.
            target.SetRenderMode(RenderMode.Wireframe);
            target.SetCameraProjectionMode(EViewProjectionMode.Perspective);

            using (var generator = Generator(TestModel.CubeDocument(out _, out _)))
            using (var image = generator.GenerateImage())
            {
                AssertFilled(image, 200, 150, LightGreen);
                Assert.Equal(EViewProjectionMode.Orthographic, target.ProjectionMode);
                Assert.Equal(RenderMode.Shaded, target.RenderMode);
            }
        }

        [Theory]
        [InlineData(300, 100, 1200, 400)]
        [InlineData(301, 100, 301, 100)]
        [InlineData(100, 301, 100, 301)]
        public void GenerateImage_IsOversampledFourTimesUpTo300Pixels(int width, int height, int drawnWidth, int drawnHeight)
        {
            var target = FreshTarget(4405);

            // This overload takes integer sizes and a Color, where Generator passes strings. The
            // white background does not matter because only sizes are checked.
            using (var generator = new ViewImageGenerator(true, width, height, Color.White, Color.Gray, false, TestModel.CubeDocument(out _, out _)))
            using (var image = generator.GenerateImage())
            {
                Assert.Equal(new Size(width, height), image.Size);
                // The four-times rule applies only while both sides are at most 300. For example,
                // 300 by 100 is drawn at 1200 by 400, while 301 by 100 or 100 by 301 is drawn at
                // the size asked for.
                Assert.Equal(new Size(drawnWidth, drawnHeight), new Size(target.Width, target.Height));
            }
        }

        [Fact]
        public void GenerateJpgImage_ReturnsJpegOfTheRequestedSize()
        {
            // The target is not used here, but it must exist on the current port before the
            // generator is made.
            FreshTarget(4406);
            var document = TestModel.CubeDocument(out _, out var instance);
            var view = TestModel.AddView(document, "Front", instance);

            using (var generator = Generator(document))
            using (var image = Image.FromStream(new MemoryStream(generator.GenerateJpgImage(view))))
            {
                Assert.Equal(ImageFormat.Jpeg.Guid, image.RawFormat.Guid);
                Assert.Equal(new Size(200, 150), image.Size);
            }
        }

        [Fact]
        public void GenerateImage_FromCache_BuildsOneGeneratorASpecificationAndDrawsByKindOfEntity()
        {
            var target = FreshTarget(4407);
            var document = TestModel.CubeDocument(out _, out var instance);
            var view = TestModel.AddView(document, "Front", instance);
            var root = document.GetProduct().RootOccurrence;
            var step = new ProcessStepRecord { OccurrenceIdsInBuildout = { root.Id } };
            // The cache belongs to the caller. Entries are keyed by the settings passed in, so
            // different settings give another generator.
            var generators = new Dictionary<ImageGeneratorSpecification, IViewImageGenerator>();
            Bitmap Draw(IDynamicObject entity, int red)
            {
                // With red 144 and the fixed green 238 and blue 144, the background equals
                // LightGreen. With red 0 it is another colour, and so another specification.
                return ViewImageGenerator.GenerateImage(generators, entity, 200, 150, red, 238, 144, Color.Gray,
                    RenderMode.NotSet, false, ReducedPointFont.DefaultFont, false, document);
            }

            try
            {
                using (var image = Draw(view, 144))
                {
                    AssertFilled(image, 200, 150, LightGreen);
                }
                // After one image the cache holds exactly one generator, which is kept for the
                // identity check after the process step.
                var cached = generators.Values.Single();

                // A process step drawn with the same settings must reuse the cached generator. Its
                // image shows the occurrences listed in OccurrenceIdsInBuildout.
                using (var image = Draw(step, 144))
                {
                    AssertFilled(image, 200, 150, LightGreen);
                    // The step's build-out (the root without its descendants) is what is shown.
                    Assert.Equal(new[] { root.Id }, target.VisibleOccurrenceIds);
                }
                Assert.Same(cached, generators.Values.Single());
                // An entity that is neither a view nor a step gives null. Because the count is 2
                // after the next draw, it also adds no cache entry.
                Assert.Null(Draw(new OtherEntity(), 144));

                Draw(view, 0).Dispose();
                // Only the red component changed, and that alone creates a second entry.
                Assert.Equal(2, generators.Count);
            }
            finally
            {
                // The generators in the cache are not disposed by the static GenerateImage, so the
                // test disposes them even when an assertion fails.
                foreach (var generator in generators.Values)
                {
                    ((IDisposable)generator).Dispose();
                }
            }
        }

        [Fact]
        public void GenerateImageForProcessStep_ShowsTheBuildoutAndAppliesTheSceneInfo()
        {
            var target = FreshTarget(4408);
            var document = TestModel.CubeDocument(out var part, out var instance);
            var product = document.GetProduct();
            // Root: the cube, and a sub-assembly holding the cube placed twice.
            var sub = product.CreateCadAssembly();
            var inner = product.CreateCadInstance();
            inner.ReferencedEntity = part;
            sub.AddInstance(inner);
            var subInstances = new[] { product.CreateCadInstance(), product.CreateCadInstance() };
            foreach (var subInstance in subInstances)
            {
                subInstance.ReferencedEntity = sub;
                product.RootAssembly.AddInstance(subInstance);
            }
            // The tree must be rebuilt so the sub-assembly occurrences and the cubes inside them
            // appear in product.Occurrences for the lookups below.
            product.RebuildOccurrenceTree();
            var cube = (ICadPartOccurrence)product.Occurrences.Single(o => o.Instance == instance);
            // The built occurrence is the first placement of the sub-assembly. Child is the
            // second, and childCube is the cube beneath child.
            var built = product.Occurrences.Single(o => o.Instance == subInstances[0]);
            var child = product.Occurrences.Single(o => o.Instance == subInstances[1]);
            var childCube = product.Occurrences.Single(o => o.Parent == child);
            var placement = new ProcessStepPlacement
            {
                Placement = Translation(1, 0, 0),
                CoordinateSystem = Translation(2, 0, 0),
                AnimationPlacement = Translation(3, 0, 0),
                AnimationCoordinateSystem = Translation(4, 0, 0)
            };
            var color = new Color4f(0, 0, 1);
            // The scene information adds child, together with its descendants, to the build-out,
            // and supplies a camera plus the placement and colour for the top-level cube.
            var info = new ProcessStepEvaluatedAdditionalSceneInfo
            {
                CameraSettings = new CameraSettings { Eye = new Vector3d(1, 1, 1) },
                VisibleChildOccurrences = new[] { child },
                PlacementInfo = { { cube, placement } },
                ColorInfo = { { cube, color } }
            };
            var updates = new List<DocUpdateArgs>();
            document.DocumentModified += (sender, args) => updates.Add(args);
            using (var generator = Generator(document))
            using (var image = generator.GenerateImageForProcessStep(new[] { built.Id }, info))
            {
                AssertFilled(image, 200, 150, LightGreen);
                // The expected set is built alone, because the build-out shows no descendants,
                // plus child and childCube from the scene information. The top-level cube is not
                // shown even though it has a placement.
                Assert.Equal(new[] { built.Id, child.Id, childCube.Id }.OrderBy(id => id), target.VisibleOccurrenceIds.OrderBy(id => id));
                Assert.Same(info.CameraSettings, target.CameraSettings);
                // Each of the four matrices must reach its own map on the target, keyed by the
                // cube's occurrence id.
                Assert.Same(placement.Placement, target.Placements[cube.Id]);
                Assert.Same(placement.CoordinateSystem, target.CoordinateSystems[cube.Id]);
                Assert.Same(placement.AnimationPlacement, target.AnimationPlacements[cube.Id]);
                Assert.Same(placement.AnimationCoordinateSystem, target.AnimationCoordinateSystems[cube.Id]);
                Assert.Same(color, cube.ViewOverrideColor);
                Assert.Contains(updates, u => u.UpdateType == DocUpdateType.ViewOverrideAppearance && u.EntityIds.Contains(cube.Id));
            }
        }

        [Fact]
        public void GenerateImageForProcessStep_WithoutSceneInfoOrProduct_ShowsOnlyTheBuildoutOrNothing()
        {
            var target = FreshTarget(4409);
            var document = TestModel.CubeDocument(out var part, out _);
            var occurrence = TestModel.OccurrenceOf(part);
            var root = document.GetProduct().RootOccurrence;
            var info = new ProcessStepEvaluatedAdditionalSceneInfo { PlacementInfo = { { occurrence, new ProcessStepPlacement() } } };

            using (var generator = Generator(document))
            {
                // The first step leaves placements on the target. The next call passes no scene
                // information and must clear them.
                generator.GenerateImageForProcessStep(new[] { occurrence.Id }, info).Dispose();
                using (var image = generator.GenerateImageForProcessStep(new[] { root.Id }, null))
                {
                    AssertFilled(image, 200, 150, LightGreen);
                    Assert.Equal(new[] { root.Id }, target.VisibleOccurrenceIds);
                    // The placements of the step before are reset.
                    Assert.Empty(target.Placements);
                    Assert.Empty(target.AnimationCoordinateSystems);
                }
            }

            // The tool is built directly here, without a document.
            using (var tool = new RenderImageGeneratorTool(true, 200, 150, ERenderMode.Render, new RenderToolkit(), Color.White,
                Color.Gray, RenderMode.NotSet, false, ReducedPointFont.DefaultFont, false))
            {
                // With null as the last argument, in place of a product, the tool returns null and
                // not an image.
                Assert.Null(tool.GenerateImageForProcessStep(new[] { root.Id }, info, null));
            }
        }

        [Fact]
        public void BackgroundColorAndResize_GoToTheRendererAndTheNextImage()
        {
            var target = FreshTarget(4410);

            using (var generator = Generator(TestModel.CubeDocument(out _, out _)))
            {
                // One colour is written to both the top and bottom of the target's background, so
                // the background has no gradient.
                generator.BackgroundColor = Color.Orange;
                Assert.Equal(Color.Orange, target.BackgroundTopColor);
                Assert.Equal(Color.Orange, target.BackgroundBottomColor);

                // At 400 by 300 one side is over 300, so the target takes exactly this size and is
                // not enlarged.
                generator.Resize(400, 300);
                Assert.Equal(new Size(400, 300), new Size(target.Width, target.Height));

                using (var image = generator.GenerateImage())
                {
                    // Drawn at the new size, still scaled to the size asked for at first.
                    AssertFilled(image, 200, 150, Color.Orange);
                    // Making the image does not change the target's size back.
                    Assert.Equal(new Size(400, 300), new Size(target.Width, target.Height));
                }
            }
        }

        [Fact]
        public void Dispose_PutsTheSavedStateBackOnce()
        {
            var target = FreshTarget(4411);
            // Size and render settings are set before the generator exists, so there is known
            // state for Dispose to bring back.
            target.Resize(640, 480);
            target.SetRenderSettings(new RenderSettings { Wireframe = true, Transparent = true });
            var generator = Generator(TestModel.CubeDocument(out _, out _));
            // Creating the generator switches off both wireframe and transparency on the target.
            Assert.False(target.RenderSettings.Wireframe || target.RenderSettings.Transparent);

            generator.Dispose();
            Assert.True(target.RenderSettings.Wireframe && target.RenderSettings.Transparent);
            Assert.True(target.ImageCaptureStateRestored);
            Assert.Equal(new Size(640, 480), new Size(target.Width, target.Height));
            // After Dispose the top background colour reads white again, not the generator's
            // green.
            Assert.Equal(Color.White, target.BackgroundTopColor);

            // The target is changed after the first Dispose. A second Dispose must leave these
            // changes in place, which shows the state is restored only once.
            target.SetRenderSettings(new RenderSettings());
            target.Resize(10, 10);
            generator.Dispose();
            Assert.False(target.RenderSettings.Wireframe);
            Assert.Equal(new Size(10, 10), new Size(target.Width, target.Height));
        }

        [Fact]
        public void ParseColorAndParseInt_ReadHexColoursAndIntegers_AndThrowOnMalformedValues()
        {
            // Each pair of hex digits gives one channel, so FF, 80 and 00 become 255, 128 and 0.
            Assert.Equal(Color.FromArgb(255, 128, 0), ViewImageGenerator.ParseColor("#FF8000"));
            Assert.Equal(42, ViewImageGenerator.ParseInt("42"));
            Assert.Throws<FormatException>(() => ViewImageGenerator.ParseColor("#GG8000"));
            Assert.Throws<FormatException>(() => ViewImageGenerator.ParseInt("4x2"));
        }

        [Fact]
        public void GenerateImagesForAnimationSequence_WritesTheStartImageAndOneImageATick()
        {
            var target = FreshTarget(4412);
            var document = TestModel.CubeDocument(out var part, out var instance);
            var cube = TestModel.OccurrenceOf(part);
            var cuts = new[] { TestModel.Plane(0, 0, 0, 1, 0, 0), TestModel.Plane(0, 0, 0, 0, 1, 0), TestModel.Plane(0, 0, 0, 0, 0, 1) };
            var sequence = new EvaluatedAnimationSequence(new AnimationSequenceId(7));
            // There are three frames at x = 0, 4 and 8. The first two last 1 second each and the
            // last takes no time. Each frame carries one of the three cut planes, whose normals
            // point along x, y and z.
            for (var i = 0; i < 3; ++i)
            {
                var view = new NamedView(document);
                view.AddEntityToShow(TestModel.Fingerprint(-999, instance.Id));
                sequence.Frames.Add(new EvaluatedAnimationFrame
                {
                    OriginalView = view,
                    Time = i < 2 ? 1 : 0,
                    CameraSettings = new CameraSettings { Eye = new Vector3d(4 * i, 0, 10) },
                    ClippingPlanes = { cuts[i] }
                });
            }
            var frames = sequence.Frames.Cast<EvaluatedAnimationFrame>().ToList();
            // The first frame hides the cube and the second shows it again, which is traced in the
            // visible list below.
            frames[0].EntitiesToHide.Add(cube);
            frames[1].EntitiesToShow.Add(cube);
            var moveTo = new OccurrencePlacement { Placement = Translation(2, 0, 0), CoordinateSystem = Translation(0, 0, 5) };
            // The first frame moves the cube from the default placement to x = 2.
            frames[0].PlacementData.Add(new AnimationPlacementItem { Occurrence = cube, PlacementFrom = new OccurrencePlacement(), PlacementTo = moveTo });
            // The second frame moves nothing and has no placement data at all.
            frames[1].PlacementData = null;
            // The last frame takes no time: its update puts the cube where it moves to.
            var lastTo = new OccurrencePlacement { Placement = Translation(6, 0, 0) };
            frames[2].PlacementData.Add(new AnimationPlacementItem { Occurrence = cube, PlacementFrom = moveTo, PlacementTo = lastTo });
            document.GetProduct().AddAnimation(sequence);

            var sizes = new List<Size>();
            var eyes = new List<double>();
            var visible = new List<bool>();
            var cutIndices = new List<int>();
            var placements = new List<double>();
            // The callback runs at each Write and reads the target's state at the moment that
            // image is drawn.
            var stream = new RecordingStream(bitmap =>
            {
                sizes.Add(bitmap.Size);
                // Interpolated eyes are not exact, so they are rounded to six places before being
                // compared.
                eyes.Add(Math.Round(target.CameraSettings.Eye.X, 6));
                visible.Add(target.VisibleOccurrenceIds.Contains(cube.Id));
                // IndexOf gives -1 when no plane is set, because SingleOrDefault then returns
                // null, and gives the frame's index otherwise.
                cutIndices.Add(Array.IndexOf(cuts, target.ClippingPlanes.SingleOrDefault()));
                // In the Translation layout, element [0, 3] holds the x translation. The value -1
                // marks a cube with no placement on the target.
                placements.Add(target.Placements.TryGetValue(cube.Id, out var m) ? m[0, 3] : -1);
                // Cleared after each image, so the planes show which updates set them.
                target.SetClippingPlanes(new List<Plane3d>());
            });

            using (var generator = Generator(document))
            {
                var framesWritten = 0;
                generator.FrameWritten = () => framesWritten++;

                // The rate of 4 gives ticks of 0.25 s. Two 1-second frames give 8 ticks, and the
                // start image makes 9 writes, but FrameWritten is raised only for the 8 ticks.
                generator.GenerateImagesForAnimationSequence(sequence, 4, stream);

                Assert.Equal(8, framesWritten);
                Assert.Equal(Enumerable.Repeat(new Size(200, 150), 9), sizes);
                // The start image shows the first frame's view (eye 0, 0, 1); then 0.25 s a tick.
                Assert.Equal(new double[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 }, eyes);
                // The start image shows frame 0's view with the cube. Ticks 1 to 3 apply frame 0's
                // hiding, and from tick 4 frame 1 shows the cube again.
                Assert.Equal(new[] { true, false, false, false, true, true, true, true, true }, visible);
                // Frame 0's plane appears at tick 1, frame 1's at tick 4 and frame 2's at tick 8.
                // A frame's planes are applied only on the tick where it starts, so clearing them
                // in between leaves -1.
                Assert.Equal(new[] { -1, 0, -1, -1, 1, -1, -1, -1, 2 }, cutIndices);
                // Frame 0 moves the cube from 0 to 2 in steps of 0.5 but stops at 1.5, because
                // tick 4 already belongs to frame 1. Frame 1 has no placement data, so 1.5 stays,
                // and at tick 8 the zero-time frame 2 puts the cube at 6.
                Assert.Equal(new[] { -1, 0.5, 1, 1.5, 1.5, 1.5, 1.5, 1.5, 6 }, placements);
                Assert.Same(lastTo.CoordinateSystem, target.CoordinateSystems[cube.Id]);
            }
        }

        [Fact]
        public void NonRealtimeAnimationTimer_PlaysTicksTimesIntervalUntilRestarted()
        {
            // The play time is counted as ticks times 0.25 seconds, not read from a clock.
            var timer = new NonRealtimeAnimationTimer(0.25);
            var ticks = 0;
            timer.Tick += (sender, args) => ticks++;
            timer.Start();

            // FireTickEvent raises Tick at once, so the count is already 3 when it is checked.
            timer.FireTickEvent();
            timer.FireTickEvent();
            timer.FireTickEvent();
            Assert.Equal(3, ticks);
            Assert.Equal(0.75, timer.GetCurrentPlayDurationSeconds(), 10);

            // Starting the timer again resets the counted play time to zero.
            timer.Start();
            Assert.Equal(0.0, timer.GetCurrentPlayDurationSeconds());
        }

        /// <summary>A new render target on the port, the one the next generator draws on.</summary>
        private static SgRenderTarget FreshTarget(int port)
        {
            // The target factory creates its target on the current port, and later generators draw
            // on that same port, so this must run before Generator.
            TestBrowserExternalProcessManager.CurrentPort = new Port(port);
            // Registering the port makes sure the target made on it is deleted later.
            TestBrowserExternalProcessManager.RenderTargetPortsToDelete.Add(new Port(port));
            return new RenderTargetFactory().ExecuteTool();
        }

        private static ViewImageGenerator Generator(CadDocument document)
        {
            // The size and background are passed as strings here. At 200 by 150 both sides are at
            // most 300, so the image is drawn at 800 by 600 and scaled down.
            return new ViewImageGenerator(true, "200", "150", "#90EE90", Color.Gray, false, document);
        }

        /// <summary>A copy of a view with its id and another camera.</summary>
        private static INamedView StaleCopy(INamedView view)
        {
            // The copy keeps the view's id, so the generator can find the stored view, while its
            // eye can be changed without touching the original.
            var copy = view.TransformWithRespectToOwnerOccurrence(null, null);
            copy.Eye = new Vector3d(-7, -7, -7);
            return copy;
        }

        private static Matrix4x4 Translation(double x, double y, double z)
        {
            // The matrix is written row by row, with the translation in the fourth column, so
            // element [0, 3] is x.
            return new Matrix4x4(1, 0, 0, x, 0, 1, 0, y, 0, 0, 1, z, 0, 0, 0, 1);
        }

        private static void AssertPoint(double x, double y, double z, Vector3d point)
        {
            // Six decimal places leave room for the rounding error that comes from transforms and
            // interpolation.
            Assert.Equal(x, point.X, 6);
            Assert.Equal(y, point.Y, 6);
            Assert.Equal(z, point.Z, 6);
        }

        /// <summary>The image has the size and the colour, at its centre and corner.</summary>
        private static void AssertFilled(Bitmap image, int width, int height, Color color)
        {
            Assert.Equal(new Size(width, height), image.Size);
            // Only the centre and the top-left pixel are read, for example (100, 75) and (0, 0)
            // for 200 by 150. Alpha is dropped on both sides before comparing.
            foreach (var pixel in new[] { image.GetPixel(width / 2, height / 2), image.GetPixel(0, 0) })
            {
                Assert.Equal(Color.FromArgb(color.R, color.G, color.B), Color.FromArgb(pixel.R, pixel.G, pixel.B));
            }
        }

        /// <summary>
        /// The stream hands each bitmap to a callback in the test, so the test can read the
        /// target's state at the moment each image is written.
        /// </summary>
        private sealed class RecordingStream : IViewBitmapStream
        {
            private readonly Action<Bitmap> m_write;

            public RecordingStream(Action<Bitmap> write)
            {
                m_write = write;
            }

            /// <summary>
            /// The bitmap is neither stored nor disposed here. The callback reads it during the
            /// call.
            /// </summary>
            public void Write(Bitmap bitmap)
            {
                m_write(bitmap);
            }
        }

        /// <summary>An entity that is neither a view nor a process step.</summary>
        private sealed class OtherEntity : IDynamicObject
        {
        }
    }
}
