using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A view resolved against a product: what it shows and where it places occurrences.
    /// Made by ICadProduct.GenerateEvaluatedNamedView.
    /// </summary>
    public class EvaluatedNamedView : IEvaluatedNamedView
    {
        private readonly ICadProduct m_product;
        private readonly HashSet<ICadOccurrence> m_shown;
        private readonly Dictionary<ICadOccurrence, Matrix4x4> m_placements = new Dictionary<ICadOccurrence, Matrix4x4>();

        /// <summary>Resolves a view against a product; the cache may be shared between views (or null).</summary>
        public EvaluatedNamedView(ICadProduct product, INamedView view, Dictionary<int, ICadOccurrence[]> cache)
        {
            m_product = product;
            m_shown = new HashSet<ICadOccurrence>(EntityVisibilityMap.GetUnionOfRawViewEntities(product, view.EntitiesToShow, view.Queries, cache)
                .OfType<ICadOccurrence>());
            foreach (var item in view.Placement)
            {
                foreach (var occurrence in EntityVisibilityMap.Resolve(product, item.Key, cache))
                {
                    m_placements[occurrence] = item.Value.Placement;
                }
            }
        }

        public IEnumerable<ICadOccurrence> GetAllVisibleOccurrences()
        {
            return m_product.Occurrences.Where(IsOccurrenceVisible);
        }

        public bool IsOccurrenceVisible(ICadOccurrence occurrence)
        {
            return m_shown.Contains(occurrence);
        }

        public Matrix4x4 GetPlacement(ICadOccurrence occurrence)
        {
            return occurrence != null && m_placements.TryGetValue(occurrence, out var placement) ? placement : null;
        }

        /// <summary>
        /// The view's colours resolved to part occurrences (an override of an assembly colours the
        /// parts under it; later overrides win); null when the view has none. visibleOnly is not used
        /// by this model.
        /// </summary>
        public static Dictionary<ICadOccurrence, Color4f> BuildNewColorOverrideMap(ICadDocument document, INamedView view, bool visibleOnly)
        {
            return BuildOverrideMap(document, view.ColorOverrides);
        }

        /// <summary>As BuildNewColorOverrideMap, for the view's opacities.</summary>
        public static Dictionary<ICadOccurrence, float> BuildNewOpacityOverrideMap(ICadDocument document, INamedView view, bool visibleOnly)
        {
            return BuildOverrideMap(document, view.OpacityOverrides);
        }

        private static Dictionary<ICadOccurrence, T> BuildOverrideMap<T>(ICadDocument document, IDictionary<IFingerprint, T> overrides)
        {
            if (overrides == null || overrides.Count == 0)
            {
                return null;
            }
            var product = document.GetProduct();
            var cache = new Dictionary<int, ICadOccurrence[]>();
            var parts = product.Occurrences.OfType<ICadPartOccurrence>().ToList();
            var map = new Dictionary<ICadOccurrence, T>();
            foreach (var item in overrides)
            {
                foreach (var named in EntityVisibilityMap.Resolve(product, item.Key, cache))
                {
                    foreach (var part in parts.Where(p => IsSelfOrAncestor(named, p)))
                    {
                        map[part] = item.Value;
                    }
                }
            }
            return map;
        }

        private static bool IsSelfOrAncestor(ICadOccurrence ancestor, ICadOccurrence occurrence)
        {
            for (var o = occurrence; o != null; o = o.Parent)
            {
                if (o == ancestor)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
