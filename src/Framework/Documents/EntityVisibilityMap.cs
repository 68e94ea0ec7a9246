/*
 * Turns what a view names into one set of occurrences. Resolve maps a single fingerprint to
 * occurrences in one of two ways: by instance or component through a cache owned by the caller, or
 * by a breadcrumb path from the root. GetUnionOfRawViewEntities joins those results with the query
 * results, then adds every occurrence below anything named. The cache lives across calls and is
 * shared between views, and its entries are reused as stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.Fingerprints;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// Resolves what views name (fingerprints and queries) to occurrences.
    /// </summary>
    public static class EntityVisibilityMap
    {
        /// <summary>
        /// The occurrences the fingerprints and queries name, with every occurrence under them, as one set. The cache keeps the
        /// occurrences of instances and components by their id between calls.
        /// </summary>
        public static HashSet<ICadEntity> GetUnionOfRawViewEntities(ICadDocument document, IEnumerable<IFingerprint> entitiesToShow, IEnumerable<EntityQuery> queries, Dictionary<int, ICadOccurrence[]> cache)
        {
            return GetUnionOfRawViewEntities(document.GetProduct(), entitiesToShow, queries, cache);
        }

        internal static HashSet<ICadEntity> GetUnionOfRawViewEntities(ICadProduct product, IEnumerable<IFingerprint> entitiesToShow, IEnumerable<EntityQuery> queries, Dictionary<int, ICadOccurrence[]> cache)
        {
            var result = new HashSet<ICadEntity>();
            foreach (var fingerprint in entitiesToShow)
            {
                result.UnionWith(Resolve(product, fingerprint, cache));
            }
            foreach (var query in queries)
            {
                result.UnionWith(query.Evaluate(product));
            }
            // Adds descendants at any depth, because HasAncestorIn walks every parent. ToList
            // finishes the filter against the named set before the result grows. For example,
            // naming an assembly occurrence adds its children and the parts under them.
            result.UnionWith(product.Occurrences.Where(o => HasAncestorIn(o, result)).ToList());
            return result;
        }

        private static bool HasAncestorIn(ICadOccurrence occurrence, HashSet<ICadEntity> entities)
        {
            for (var o = occurrence.Parent; o != null; o = o.Parent)
            {
                if (entities.Contains(o))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The occurrences a fingerprint names: [-999, instanceId] the instance's, [-666, componentId]
        /// the component's, else the one at the path from the root (its first id read as the root assembly).
        /// </summary>
        public static ICadOccurrence[] Resolve(ICadProduct product, IFingerprint fingerprint, Dictionary<int, ICadOccurrence[]> cache)
        {
            var path = (fingerprint as TemporaryOccurrencesFingerprint)?.BreadCrumbPath?.Path;
            // A fingerprint that is not a TemporaryOccurrencesFingerprint, or whose path is empty,
            // names nothing.
            if (path == null || path.Count == 0)
            {
                return new ICadOccurrence[0];
            }
            // A two-id path led by the instance marker names every occurrence of that instance. An
            // unknown id gives an empty array, and that empty array is cached too.
            if (path.Count == 2 && path[0] == TemporaryOccurrencesFingerprint.InstanceMarker)
            {
                // The cache key is the bare id. Instance and component ids come from the product's
                // one counter, so the two kinds cannot collide.
                return Cached(cache, path[1], () =>
                {
                    var instance = product.InstanceById(path[1]);
                    return instance == null ? new ICadOccurrence[0] : product.Occurrences.Where(o => o.Instance == instance).ToArray();
                });
            }
            if (path.Count == 2 && path[0] == TemporaryOccurrencesFingerprint.ComponentMarker)
            {
                return Cached(cache, path[1], () =>
                {
                    var component = product.ComponentById(path[1]);
                    return component == null ? new ICadOccurrence[0] : component.Occurrences.ToArray();
                });
            }
            // Copies the path so the fingerprint stays untouched, then swaps its first id for the
            // root assembly's; for example, [7, 12, 15] becomes [rootId, 12, 15].
            var ids = new List<int>(path);
            ids[0] = product.RootAssembly.Id;
            var occurrence = product.OccurrenceByBreadcrumb(ids);
            return occurrence == null ? new ICadOccurrence[0] : new[] { occurrence };
        }

        private static ICadOccurrence[] Cached(Dictionary<int, ICadOccurrence[]> cache, int id, Func<ICadOccurrence[]> evaluate)
        {
            // Without a cache, every call evaluates afresh.
            if (cache == null)
            {
                return evaluate();
            }
            // A stored entry, empty or not, is returned as it is and never recomputed.
            if (!cache.TryGetValue(id, out var occurrences))
            {
                occurrences = evaluate();
                cache[id] = occurrences;
            }
            return occurrences;
        }
    }
}
