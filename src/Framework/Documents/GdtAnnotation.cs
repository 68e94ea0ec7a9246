using System.Collections.Generic;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// The kinds of entity a CoreEntityId names.
    /// </summary>
    public enum EntityType
    {
        /// <summary>A face (EntityId: its face id) of a part (ParentId: the part id).</summary>
        CadPart
    }

    /// <summary>
    /// Names an entity by type, id and the id of its parent.
    /// </summary>
    public class CoreEntityId
    {
        /// <summary>Creates an entity id.</summary>
        public CoreEntityId(EntityType entityType, int entityId, int parentId)
        {
            EntityType = entityType;
            EntityId = entityId;
            ParentId = parentId;
        }

        /// <summary>The kind of entity.</summary>
        public EntityType EntityType { get; }

        /// <summary>The id of the entity.</summary>
        public int EntityId { get; }

        /// <summary>The id of its parent.</summary>
        public int ParentId { get; }
    }

    /// <summary>
    /// A GD&amp;T annotation and the entities it is associated with. Add it to ICadProduct.GdtAnnotations.
    /// </summary>
    public class GdtAnnotation
    {
        private readonly List<CoreEntityId> m_associations = new List<CoreEntityId>();

        /// <summary>The associated entities.</summary>
        public IReadOnlyList<CoreEntityId> GdtAssociations
        {
            get { return m_associations; }
        }

        /// <summary>Associates an entity.</summary>
        public void AddGdtAssociation(CoreEntityId entityId)
        {
            m_associations.Add(entityId);
        }
    }
}
