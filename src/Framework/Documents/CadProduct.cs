/*
 * Holds the product's components, instances, views, animations and occurrence tree. One counter
 * hands out ids to components, instances, bodies, supplemental geometry and occurrences alike.
 * Occurrences are rebuilt by walking from the root instance through assembly instances down to
 * part bodies, each keyed by the ids on its path. The old key map is kept while the new one is
 * built, so an occurrence can be reused or keep its id. Occurrences and the path lookups read
 * whatever the last rebuild produced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.Documents.Animation;
using Selmevex.Core.Framework.Documents.Proxies;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Utility.CustomEventArgs;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// The product of a CadDocument. It starts with an empty root assembly and its root occurrence.
    /// </summary>
    public class CadProduct : ICadProduct
    {
        /// <summary>
        /// Holds parts and assemblies only; instances are kept apart, and bodies from CreateCadBody
        /// are not stored at all, so ComponentById finds no body.
        /// </summary>
        private readonly Dictionary<int, ICadComponent> m_components = new Dictionary<int, ICadComponent>();
        private readonly Dictionary<int, ICadInstance> m_instances = new Dictionary<int, ICadInstance>();
        private readonly List<IEvaluatedAnimationSequence> m_animations = new List<IEvaluatedAnimationSequence>();
        private readonly CadInstance m_rootInstance;
        /// <summary>
        /// Keys are ids joined by "/", starting with the root assembly id rather than the root
        /// instance id; the whole map is replaced on each rebuild.
        /// </summary>
        private Dictionary<string, CadOccurrence> m_occurrencesByPath = new Dictionary<string, CadOccurrence>();
        private List<ICadOccurrence> m_occurrences = new List<ICadOccurrence>();
        /// <summary>
        /// The last id handed out; NewId increments first, so the first id is 1.
        /// </summary>
        private int m_lastId;

        /// <summary>
        /// Builds the root assembly (id 1) and a root instance (id 2) that references it; the root
        /// instance sits in no assembly and serves only as Build's starting point. The rebuild then
        /// adds the root occurrence with id 3 at key "1", and its OccurrenceAdded reaches no
        /// handler, since none can be attached yet.
        /// </summary>
        internal CadProduct(CadDocument document)
        {
            Document = document;
            var root = (CadAssembly)CreateCadAssembly();
            root.Name = root.PublishedName = "Root";
            RootAssembly = root;
            m_rootInstance = (CadInstance)CreateCadInstance();
            m_rootInstance.Name = m_rootInstance.PublishedName = root.Name;
            m_rootInstance.ReferencedEntity = root;
            RebuildOccurrenceTree();
        }

        public List<INamedView> Views { get; } = new List<INamedView>();

        /// <summary>All views (this model nests none).</summary>
        public IEnumerable<INamedView> TopLevelViews
        {
            get { return Views; }
        }

        public IReadOnlyList<ICadOccurrence> Occurrences
        {
            get { return m_occurrences; }
        }

        /// <summary>The root occurrence.</summary>
        public ICadOccurrence RootOccurrence
        {
            // Build registers the root first, so index 0 holds it after any rebuild that produced
            // it.
            get { return m_occurrences.Count > 0 ? m_occurrences[0] : null; }
        }

        public ICadAssembly RootAssembly { get; }

        public ICadComponent RootComponentForExport
        {
            get { return RootAssembly; }
        }

        public List<GdtAnnotation> GdtAnnotations { get; } = new List<GdtAnnotation>();

        /// <summary>Raised, with the document as sender, for each added occurrence.</summary>
        public event EventHandler<EntityIdEventArgs> OccurrenceAdded;

        /// <summary>Raised, with the document as sender, for each dropped occurrence.</summary>
        public event EventHandler<RemoveOccurrenceEventArgs> OccurrenceRemoved;

        internal CadDocument Document { get; }

        internal int NewId()
        {
            return ++m_lastId;
        }

        public ICadComponent ComponentById(int id)
        {
            return m_components.TryGetValue(id, out var component) ? component : null;
        }

        public ICadAssembly AssemblyById(int id)
        {
            return ComponentById(id) as ICadAssembly;
        }

        public ICadInstance InstanceById(int id)
        {
            return m_instances.TryGetValue(id, out var instance) ? instance : null;
        }

        /// <summary>The occurrence at a path of ids from the root, or null.</summary>
        public ICadOccurrence OccurrenceByBreadcrumb(List<int> path)
        {
            // A path such as [1, 5] is looked up as "1/5"; a null path returns null instead of
            // throwing.
            return path != null && m_occurrencesByPath.TryGetValue(PathKey(path), out var occurrence) ? occurrence : null;
        }

        public ICadOccurrence FindOccurrenceByFingerprint(IFingerprint fingerprint)
        {
            // The first occurrence the fingerprint resolves to, or null when it resolves to none.
            return EntityVisibilityMap.Resolve(this, fingerprint, null).FirstOrDefault();
        }

        public INamedView GetViewById(int viewId)
        {
            return Views.FirstOrDefault(v => v.ViewId == viewId);
        }

        /// <summary>The original view of the first animation frame with that view id, or null.</summary>
        public INamedView GetOriginalAnimationFrameById(int viewId)
        {
            // Searches animations in stored order and frames in play order, skipping frames
            // without an original view.
            return m_animations.SelectMany(a => a.Frames)
                .Select(f => f.OriginalView)
                .FirstOrDefault(v => v != null && v.ViewId == viewId);
        }

        public void AddAnimation(IEvaluatedAnimationSequence sequence)
        {
            // Ids compare by value, so a new AnimationSequenceId(1) replaces the sequence stored
            // under id 1 rather than adding a second.
            m_animations.RemoveAll(a => a.Id.Equals(sequence.Id));
            m_animations.Add(sequence);
        }

        public IReadOnlyList<IEvaluatedAnimationFrame> GetAnimation(AnimationSequenceId sequenceId)
        {
            return m_animations.FirstOrDefault(a => a.Id.Equals(sequenceId))?.Frames;
        }

        public IEvaluatedAnimationFrame GetAnimationFrameById(AnimationSequenceId sequenceId, int viewId)
        {
            return GetAnimation(sequenceId)?.FirstOrDefault(f => f.OriginalView != null && f.OriginalView.ViewId == viewId);
        }

        public ICadPart CreateCadPart()
        {
            var part = new CadPart(this, NewId());
            m_components.Add(part.Id, part);
            return part;
        }

        public ICadAssembly CreateCadAssembly()
        {
            var assembly = new CadAssembly(this, NewId());
            m_components.Add(assembly.Id, assembly);
            return assembly;
        }

        public ICadInstance CreateCadInstance()
        {
            var instance = new CadInstance(NewId());
            m_instances.Add(instance.Id, instance);
            return instance;
        }

        public ICadBody CreateCadBody()
        {
            return new CadBody(NewId());
        }

        /// <summary>
        /// Rebuilds the occurrences from the root assembly down (an assembly reached again inside
        /// itself is skipped). An occurrence keeps its object and id while its path stays and it
        /// still references the same kind of entity; OccurrenceRemoved is raised for each dropped
        /// occurrence, then OccurrenceAdded for each new one.
        /// </summary>
        public void RebuildOccurrenceTree()
        {
            // The old map is swapped out, not cleared, so Build can look up each path's previous
            // occurrence while it fills the new map.
            var previous = m_occurrencesByPath;
            m_occurrencesByPath = new Dictionary<string, CadOccurrence>();
            m_occurrences = new List<ICadOccurrence>();
            var added = new List<ICadOccurrence>();
            Build(m_rootInstance, null, new List<int> { RootAssembly.Id }, new HashSet<ICadAssembly>(), previous, added);

            // An old object counts as dropped when it is absent from the new tree by reference. An
            // occurrence replaced at the same path is therefore reported removed, and its
            // replacement added, both under the same id.
            var current = new HashSet<ICadOccurrence>(m_occurrences);
            foreach (var dropped in previous.Values.Where(o => !current.Contains(o)))
            {
                OccurrenceRemoved?.Invoke(Document, new RemoveOccurrenceEventArgs(dropped.Id));
            }
            // All removals are raised before any addition, and only after the whole tree is built,
            // so handlers see the finished tree.
            foreach (var occurrence in added)
            {
                OccurrenceAdded?.Invoke(Document, new EntityIdEventArgs(occurrence.Id));
            }
        }

        /// <summary>Resolves a view against the occurrence tree.</summary>
        public IEvaluatedNamedView GenerateEvaluatedNamedView(INamedView view, Dictionary<int, ICadOccurrence[]> cache)
        {
            return new EvaluatedNamedView(this, view, cache);
        }

        private void Build(ICadInstance instance, ICadOccurrence parent, List<int> path, HashSet<ICadAssembly> ancestors,
            Dictionary<string, CadOccurrence> previous, List<ICadOccurrence> added)
        {
            var assembly = instance.ReferencedAssembly;
            var part = instance.ReferencedPart;
            // An instance referencing neither kind of entity is skipped with its subtree, as is an
            // assembly already on the current path. For example, an assembly A holding an instance
            // of A is built once rather than endlessly.
            if ((assembly == null && part == null) || (assembly != null && ancestors.Contains(assembly)))
            {
                return;
            }
            var key = PathKey(path);
            previous.TryGetValue(key, out var old);
            CadOccurrence occurrence;
            // Reuse needs the same instance object, the same parent object and the same kind. A
            // replaced parent therefore replaces every descendant too, though each one keeps its
            // id through old?.Id.
            if (old != null && old.Instance == instance && old.Parent == parent && (assembly != null ? old is CadAssemblyOccurrence : old is CadPartOccurrence))
            {
                occurrence = old;
            }
            else
            {
                var id = old?.Id ?? NewId();
                occurrence = assembly != null
                    ? (CadOccurrence)new CadAssemblyOccurrence(this, id, instance, parent)
                    : new CadPartOccurrence(this, id, instance, parent);
                added.Add(occurrence);
            }
            Register(key, occurrence);

            if (assembly != null)
            {
                // The assembly is in the ancestor set only while its children are built, so it may
                // appear again in sibling branches.
                ancestors.Add(assembly);
                foreach (var child in assembly.Instances)
                {
                    Build(child, occurrence, new List<int>(path) { child.Id }, ancestors, previous, added);
                }
                ancestors.Remove(assembly);
                return;
            }

            var bodyNodes = new List<ICadBodyOccurrence>();
            foreach (var body in part.Bodies)
            {
                // A body's key extends the part occurrence's path with the body id. A body
                // occurrence is reused only if it still hangs under this very occurrence and
                // references the same body.
                var bodyKey = PathKey(new List<int>(path) { body.Id });
                previous.TryGetValue(bodyKey, out var oldBody);
                var bodyOccurrence = oldBody as CadBodyOccurrence;
                if (bodyOccurrence == null || bodyOccurrence.Parent != occurrence || bodyOccurrence.ReferencedEntity != body)
                {
                    bodyOccurrence = new CadBodyOccurrence(this, oldBody?.Id ?? NewId(), occurrence, body);
                    added.Add(bodyOccurrence);
                }
                Register(bodyKey, bodyOccurrence);
                bodyNodes.Add(bodyOccurrence);
            }
            ((CadPartOccurrence)occurrence).BodyNodes = bodyNodes;
        }

        private void Register(string key, CadOccurrence occurrence)
        {
            // Each key must be new in this rebuild; the same instance added twice to one assembly
            // gives the same path twice, and Dictionary.Add then throws.
            m_occurrencesByPath.Add(key, occurrence);
            m_occurrences.Add(occurrence);
        }

        private static string PathKey(IEnumerable<int> path)
        {
            // For example, [1, 5, 9] becomes "1/5/9".
            return string.Join("/", path);
        }
    }
}
