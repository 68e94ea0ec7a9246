/*
 * Links a part occurrence to its part and holds the display state that views give it. The part,
 * action id and transform are read through the instance on each get. CadProduct sets the body
 * occurrences on every rebuild of the occurrence tree.
 */
using System.Collections.Generic;
using Selmevex.Core.Framework.Documents.Proxies;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// An occurrence of a part, with the display state views give it.
    /// </summary>
    public class CadPartOccurrence : CadOccurrence, ICadPartOccurrence
    {
        internal CadPartOccurrence(CadProduct product, int id, ICadInstance instance, ICadOccurrence parent)
            : base(product, id, instance, parent)
        {
        }

        /// <summary>
        /// Read through the instance each time, so pointing the instance at another part changes
        /// what this returns without a rebuild.
        /// </summary>
        public ICadPart ReferencedPart
        {
            get { return Instance.ReferencedPart; }
        }

        public IReadOnlyList<ICadBodyOccurrence> BodyNodes { get; internal set; } = new List<ICadBodyOccurrence>();

        public int ActionId
        {
            get { return Instance.ActionId; }
        }

        public bool IsDeleted { get; set; }

        public bool ViewFlashing { get; set; }

        public Color4f ViewOverrideColor { get; set; }

        public float? QueryViewOverrideOpacity { get; set; }

        public Color4f OverrideColor { get; set; }

        public Matrix4x4 InstanceTransform
        {
            get { return Instance.Transform; }
        }
    }
}
