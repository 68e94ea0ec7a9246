using System.Collections.Generic;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A view resolved against the current occurrence tree.
    /// </summary>
    public interface IEvaluatedNamedView
    {
        /// <summary>The occurrences the view shows, with the descendants of each shown one, in tree order.</summary>
        IEnumerable<ICadOccurrence> GetAllVisibleOccurrences();

        /// <summary>True when the view shows the occurrence or one of its ancestors.</summary>
        bool IsOccurrenceVisible(ICadOccurrence occurrence);

        /// <summary>The view's placement of the occurrence, or null.</summary>
        Matrix4x4 GetPlacement(ICadOccurrence occurrence);
    }
}
