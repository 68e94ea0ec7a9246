using System;
using System.Collections.Generic;
using System.Linq;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A saved query of a view: it names the occurrences that match a condition.
    /// </summary>
    public class EntityQuery
    {
        private readonly Func<ICadOccurrence, bool> m_matches;

        /// <summary>Creates a query from its condition.</summary>
        public EntityQuery(Func<ICadOccurrence, bool> matches)
        {
            m_matches = matches;
        }

        /// <summary>The occurrences of the product that match.</summary>
        public IEnumerable<ICadOccurrence> Evaluate(ICadProduct product)
        {
            return product.Occurrences.Where(m_matches);
        }
    }
}
