using System.Linq;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility.Loader;
using Selmevex.Core.Framework.Utility.Math;
using Xunit;

// The render target factory and the toolkit factory keep static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Selmevex.Render.Tests
{
    /// <summary>
    /// Builds the documents the tests share, through the model's own calls.
    /// </summary>
    internal static class TestModel
    {
        /// <summary>
        /// A closed 2x2x2 box centred on the origin: each face one 4-vertex strip wound outward,
        /// its 8 positions shared by the faces, FacePids 1 to 6.
        /// </summary>
        public static PartMesh Cube()
        {
            var mesh = new PartMesh { PartMeshType = PartMeshType.BRep };
            // Position i has x, y, z taken from bits 0, 1, 2 of i.
            for (var i = 0; i < 8; ++i)
                mesh.PositionList.Add(new Coords3f((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
            // Each face's corners counter-clockwise seen from outside, with its normal.
            var faces = new[]
            {
                new[] { 4, 5, 7, 6 }, new[] { 0, 2, 3, 1 }, new[] { 1, 3, 7, 5 },
                new[] { 0, 4, 6, 2 }, new[] { 2, 6, 7, 3 }, new[] { 0, 1, 5, 4 },
            };
            var normals = new[] { new Coords3f(0, 0, 1), new Coords3f(0, 0, -1), new Coords3f(1, 0, 0), new Coords3f(-1, 0, 0), new Coords3f(0, 1, 0), new Coords3f(0, -1, 0) };
            for (var f = 0; f < 6; ++f)
            {
                mesh.NormalList.Add(normals[f]);
                var face = new TriStripFace { FacePid = f + 1 };
                var strip = new TriStrip();
                // Strip order c0, c1, c3, c2 gives the triangles (c0, c1, c3) and (c3, c1, c2).
                foreach (var corner in new[] { 0, 1, 3, 2 })
                {
                    strip.vertexList.Add(mesh.Vertex2PositionMap.Count);
                    mesh.Vertex2PositionMap.Add(faces[f][corner]);
                    mesh.Vertex2NormalMap.Add(f);
                }
                face.StripData.Add(strip);
                mesh.AddFace(face);
            }
            return mesh;
        }

        /// <summary>
        /// A document with the part "Cube" placed once under the root assembly.
        /// </summary>
        public static CadDocument CubeDocument(out ICadPart part, out ICadInstance instance)
        {
            var document = new CadDocument();
            var product = document.GetProduct();
            part = product.CreateCadPart();
            part.Name = "Cube";
            part.PublishedName = "Cube";
            part.SetMesh("cube", Cube(), new MeshControls(), 7, true);
            instance = product.CreateCadInstance();
            instance.Name = "Cube";
            instance.PublishedName = "Cube";
            instance.ReferencedEntity = part;
            product.RootAssembly.AddInstance(instance);
            product.RebuildOccurrenceTree();
            return document;
        }

        /// <summary>The single occurrence of a part.</summary>
        public static ICadPartOccurrence OccurrenceOf(ICadPart part)
        {
            return part.Occurrences.OfType<ICadPartOccurrence>().Single();
        }

        /// <summary>
        /// A view of the document that shows an instance through a [-999, instance id]
        /// fingerprint and is cut by the given planes.
        /// </summary>
        public static NamedView AddView(CadDocument document, string name, ICadInstance shown, params Plane3d[] planes)
        {
            var view = new NamedView(document) { PublishedName = name };
            view.ClippingPlanes.AddRange(planes);
            if (shown != null)
                view.AddEntityToShow(Fingerprint(-999, shown.Id));
            document.GetProduct().Views.Add(view);
            return view;
        }

        /// <summary>A fingerprint of the given path.</summary>
        public static TemporaryOccurrencesFingerprint Fingerprint(params int[] path)
        {
            var crumbs = new CadDocBreadCrumbPath();
            foreach (var id in path)
                crumbs.AddId(id);
            return new TemporaryOccurrencesFingerprint(crumbs);
        }

        /// <summary>The plane through a point with a normal.</summary>
        public static Plane3d Plane(double px, double py, double pz, double nx, double ny, double nz)
        {
            return new Plane3d(new Vector3d(px, py, pz), new Vector3d(nx, ny, nz));
        }
    }
}
