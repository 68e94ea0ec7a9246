namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// The state of a view's box clipping: which of its six planes is primary and which are on.
    /// </summary>
    public class ClippingPlaneInfo
    {
        /// <summary>The index of the primary clipping plane.</summary>
        public int primaryClippingPlane;

        /// <summary>Whether each of the six box planes is on.</summary>
        public bool[] enabled = new bool[6];
    }
}
