using System.Collections.Generic;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility.Loader;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A part: a mesh, its bodies and its colours.
    /// </summary>
    public interface ICadPart : ICadComponent
    {
        /// <summary>The action id.</summary>
        int ActionId { get; set; }

        /// <summary>The colour of faces without their own.</summary>
        Color4f DefaultColor { get; set; }

        /// <summary>The colour most faces carry (faces without one count as the default colour).</summary>
        Color4f DominantColor { get; }

        /// <summary>True when the part stands for a body of its parent assembly.</summary>
        bool IsPartActuallyABody { get; set; }

        /// <summary>The bounding box of the part.</summary>
        BBox BBox { get; }

        /// <summary>The persistent id given with the mesh.</summary>
        uint Pid { get; }

        /// <summary>The bodies of the part.</summary>
        IReadOnlyList<ICadBody> Bodies { get; }

        /// <summary>Adds a body.</summary>
        void AddBody(ICadBody body);

        /// <summary>The part mesh (null without one).</summary>
        PartMesh GetMesh();

        /// <summary>The shared mesh data (null when the mesh was not set as sharable).</summary>
        ICadSharableMeshData GetSharableMesh();

        /// <summary>Sets the mesh made under a key, the part's id and whether the mesh is shared.</summary>
        void SetMesh(string processKey, PartMesh mesh, MeshControls controls, uint pid, bool sharable);

        /// <summary>Computes the visual signature of the mesh without changing its face ids.</summary>
        void BuildVizSignaturesLeaveFacePids();
    }
}
