using System.Collections.Generic;

namespace Selmevex.Core.Framework.Fingerprints
{
    /// <summary>
    /// A list of ids, e.g. the instance ids from the root assembly down to an occurrence.
    /// </summary>
    public class CadDocBreadCrumbPath
    {
        /// <summary>The ids in order.</summary>
        public List<int> Path { get; } = new List<int>();

        /// <summary>Appends an id.</summary>
        public void AddId(int id)
        {
            Path.Add(id);
        }
    }
}
