/*
 * Builds a one-part document holding a 2x2x2 cube, adds two cut views, runs the lightweight and
 * heavyweight cap passes of CapTool and prints what each made. It then stores a three-frame camera
 * animation and renders a JPEG of the one-cut view and PNG images of the animation into the folder
 * named on the command line. The occurrence tree is rebuilt once the instance is in the root
 * assembly, before any view or cap is made. It ends by passing a three-item CefSharp menu model to
 * DisabledCefSharpContextMenu and printing the item count before and after.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using CefSharp;
using Selmevex.Core.Component.Render.Implementation.Toolkits;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Animation;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Toolkits;
using Selmevex.Core.Framework.Utility.Loader;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Render.Example
{
    /// <summary>
    /// Caps the cut views of a cube document, writes images into a folder, empties a context menu.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: mono Example.exe OUTPUT_FOLDER");
                return 1;
            }
            // CreateDirectory also creates missing parent folders and does nothing when the folder
            // exists; FullName gives the absolute path that every file below is written under.
            var folder = Directory.CreateDirectory(args[0]).FullName;

            var document = new CadDocument();
            var product = document.GetProduct();
            var part = product.CreateCadPart();
            part.Name = part.PublishedName = "Cube";
            // The mesh is stored under the key "cube", with 7 as the part's Pid, and is marked
            // sharable, so CadPart.SetMesh also wraps it in shared mesh data.
            part.SetMesh("cube", Cube(), new MeshControls(), 7, true);
            var instance = product.CreateCadInstance();
            instance.Name = instance.PublishedName = "Cube";
            instance.ReferencedEntity = part;
            product.RootAssembly.AddInstance(instance);
            // The document already made root assembly 1, root instance 2 and root occurrence 3, so
            // the part got id 4 and the instance id 5. This rebuild keeps the root occurrence and
            // adds the cube's occurrence at path "1/5" with id 6.
            product.RebuildOccurrenceTree();
            // Both views share the plane through the origin along +z; TwoCuts adds one through
            // (0.5, 0, 0) along +x, so it is the only view with two planes.
            var oneCut = AddView(document, "OneCut", instance, new Plane3d(new Vector3d(0, 0, 0), new Vector3d(0, 0, 1)));
            AddView(document, "TwoCuts", instance, new Plane3d(new Vector3d(0, 0, 0), new Vector3d(0, 0, 1)),
                new Plane3d(new Vector3d(0.5, 0, 0), new Vector3d(1, 0, 0)));

            // Lightweight caps: display geometry attached to each cut view.
            var capTool = new CapTool(false, false);
            capTool.AddLightWeightViewCaps(document, Color.Red, false, true, new ProgressTracker());
            foreach (var view in product.Views)
            {
                foreach (var cap in view.SectionCapGeometry)
                {
                    // After Compress each entry is a pair (normal index, vertex index).
                    var triangles = cap.VisualRepresentation.PrimitiveGroups
                        .Where(g => g.Type == PrimitiveType.TriangleList)
                        .Sum(g => g.VertexIndexData.Sum(list => list.Count / 6));
                    // With two ints per corner and three corners, a triangle takes 6 entries, so a
                    // list of 36 entries counts as 6 triangles; only TriangleList groups are
                    // counted.
                    Console.WriteLine("Lightweight cap " + cap.Name + ": " + triangles + " triangles");
                }
            }

            // Heavyweight caps: a view with two planes gets a cut copy of the part.
            capTool.AddHeavyWeightViewCaps(document, Color.Red, false, true, new ProgressTracker());
            // The filter drops instances without a part and the cube's own part, so only other
            // parts in the root assembly, such as cut copies, are printed.
            foreach (var cutPart in product.RootAssembly.Instances.Select(i => i.ReferencedPart).Where(p => p != null && p != part))
            {
                Console.WriteLine("Heavyweight cut part " + cutPart.Name + ": box " + Format(cutPart.BBox.Min) + " to " + Format(cutPart.BBox.Max));
            }

            // A three-frame animation whose camera circles the cube.
            var sequence = new EvaluatedAnimationSequence(new AnimationSequenceId(1));
            // Three eyes at height 3 and distance 6 from the z axis, a quarter turn apart: on -y,
            // then +x, then +y.
            var eyes = new[] { new Vector3d(0, -6, 3), new Vector3d(6, 0, 3), new Vector3d(0, 6, 3) };
            for (var i = 0; i < eyes.Length; ++i)
            {
                // The frame view is not added to product.Views; it is reached only as the frame's
                // OriginalView, which GetOriginalAnimationFrameById searches once the sequence is
                // stored.
                var frameView = new NamedView(document) { PublishedName = "Frame" + (i + 1), Eye = eyes[i] };
                // Each move but the last takes 0.5 s and the last frame has Time 0, so the whole
                // sequence spans 1 s.
                sequence.Frames.Add(new EvaluatedAnimationFrame
                {
                    OriginalView = frameView,
                    Time = i + 1 < eyes.Length ? 0.5 : 0.0,
                    CameraSettings = new CameraSettings { Eye = eyes[i], Up = new Vector3d(0, 0, 1) }
                });
            }
            // AddAnimation first drops any stored sequence whose id equals 1, then appends this
            // one.
            product.AddAnimation(sequence);

            // Not a test run, so the render target is RenderTargetFactory's off-screen browser.
            using (var generator = new ViewImageGenerator(true, 200, 150, Color.LightGray, Color.Red, false, document))
            {
                var jpgPath = Path.Combine(folder, "view.jpg");
                // WriteAllBytes replaces any view.jpg already in the folder.
                File.WriteAllBytes(jpgPath, generator.GenerateJpgImage(oneCut));
                Console.WriteLine("Wrote " + Path.GetFileName(jpgPath));

                var stream = new PngFolderStream(folder);
                // Images passed to stream.Write are named in the order received; FileNames then
                // lists them for the message below.
                generator.GenerateImagesForAnimationSequence(sequence, 4, stream);
                Console.WriteLine("Wrote " + string.Join(", ", stream.FileNames));
            }

            // The browser host hands its context menu to the handler before showing it.
            var menu = new MenuModel();
            menu.AddItem(CefMenuCommand.Back, "Back");
            menu.AddItem(CefMenuCommand.Reload, "Reload");
            menu.AddItem(CefMenuCommand.Print, "Print");
            var itemsBefore = menu.Count;
            // Only the menu model is supplied; the browser, frame and parameter arguments are
            // null, so the two counts show the handler's effect on the model alone.
            new DisabledCefSharpContextMenu().OnBeforeContextMenu(null, null, null, null, menu);
            Console.WriteLine("Context menu: " + itemsBefore + " items given, " + menu.Count + " left");
            return 0;
        }

        /// <summary>
        /// A closed 2x2x2 box centred on the origin: each face one 4-vertex strip wound outward,
        /// its 8 positions shared by the faces.
        /// </summary>
        private static PartMesh Cube()
        {
            var mesh = new PartMesh { PartMeshType = PartMeshType.BRep };
            // Position i has x, y, z taken from bits 0, 1, 2 of i.
            for (var i = 0; i < 8; ++i)
            {
                // For i = 5 (binary 101) this gives (1, -1, 1).
                mesh.PositionList.Add(new Coords3f((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
            }
            // Each face's corners in strip order, wound counter-clockwise seen from outside.
            var strips = new[]
            {
                new[] { 4, 5, 6, 7 }, new[] { 0, 2, 1, 3 }, new[] { 1, 3, 5, 7 },
                new[] { 0, 4, 2, 6 }, new[] { 2, 6, 3, 7 }, new[] { 0, 1, 4, 5 },
            };
            var normals = new[] { new Coords3f(0, 0, 1), new Coords3f(0, 0, -1), new Coords3f(1, 0, 0), new Coords3f(-1, 0, 0), new Coords3f(0, 1, 0), new Coords3f(0, -1, 0) };
            for (var f = 0; f < 6; ++f)
            {
                // Normal f is added in the same pass that gives face f's vertices normal index f,
                // which keeps the two lists in step.
                mesh.NormalList.Add(normals[f]);
                var strip = new TriStrip();
                foreach (var position in strips[f])
                {
                    // The new vertex index is the map's size before the add, so face f owns
                    // vertices 4f to 4f+3. For example, face 2 (+x) gets vertices 8 to 11 at
                    // positions 1, 3, 5 and 7, all with normal index 2. That makes 24 vertices
                    // over 8 shared positions, one normal each.
                    strip.vertexList.Add(mesh.Vertex2PositionMap.Count);
                    mesh.Vertex2PositionMap.Add(position);
                    mesh.Vertex2NormalMap.Add(f);
                }
                // Face pids run from 1 to 6 in the order of the strips.
                var face = new TriStripFace { FacePid = f + 1 };
                face.StripData.Add(strip);
                mesh.AddFace(face);
            }
            return mesh;
        }

        /// <summary>A view showing an instance (fingerprint [-999, id]), cut by the planes.</summary>
        private static NamedView AddView(CadDocument document, string name, ICadInstance shown, params Plane3d[] planes)
        {
            // Every view made here has eye (4, -6, 5) and +z up, so both cut views look from the
            // same place.
            var view = new NamedView(document) { PublishedName = name, Eye = new Vector3d(4, -6, 5), Up = new Vector3d(0, 0, 1) };
            view.ClippingPlanes.AddRange(planes);
            var path = new CadDocBreadCrumbPath();
            path.AddId(-999);
            path.AddId(shown.Id);
            view.AddEntityToShow(new TemporaryOccurrencesFingerprint(path));
            // Appended in call order, so product.Views lists OneCut before TwoCuts, which is the
            // order the lightweight loop prints in.
            document.GetProduct().Views.Add(view);
            return view;
        }

        private static string Format(Vector3d v)
        {
            // Invariant culture keeps the decimal point a dot, and 0.## drops trailing zeros: 1.0
            // prints as 1, 0.5 as 0.5 and 0.126 as 0.13.
            return FormattableString.Invariant($"({v.X:0.##}, {v.Y:0.##}, {v.Z:0.##})");
        }

        /// <summary>Saves each frame as frame1.png, frame2.png, ... in a folder.</summary>
        private class PngFolderStream : IViewBitmapStream
        {
            private readonly string m_folder;

            public PngFolderStream(string folder)
            {
                m_folder = folder;
            }

            public List<string> FileNames { get; } = new List<string>();

            public void Write(Bitmap bitmap)
            {
                // The number is taken before the name is recorded, so the first image is
                // frame1.png. An image whose Save throws is not recorded, and the next image
                // reuses its number.
                var name = "frame" + (FileNames.Count + 1) + ".png";
                bitmap.Save(Path.Combine(m_folder, name), ImageFormat.Png);
                FileNames.Add(name);
            }
        }
    }
}
