using System.Globalization;

namespace Selmevex.Core.Framework.Utility.Loader
{
    /// <summary>
    /// How a mesh is generated.
    /// </summary>
    public enum EMeshGeneration
    {
        /// <summary>Generated at run time and not kept with the model.</summary>
        TransientDagBase
    }

    /// <summary>
    /// The settings a mesh was made with; they make the key under which a part keeps it.
    /// </summary>
    public class MeshControls
    {
        /// <summary>How the mesh is generated.</summary>
        public EMeshGeneration MeshGeneration { get; set; }

        /// <summary>The key of a mesh made with these controls at the given tolerance.</summary>
        public string MakeProcessKey(double tolerance)
        {
            return MeshGeneration + "|" + tolerance.ToString("R", CultureInfo.InvariantCulture);
        }
    }
}
