using System;

namespace Selmevex.Core.Framework.Utility.CustomEventArgs
{
    /// <summary>
    /// Names one entity by id, e.g. an occurrence that was added.
    /// </summary>
    public class EntityIdEventArgs : EventArgs
    {
        /// <summary>Creates the arguments for an entity.</summary>
        public EntityIdEventArgs(int entityId)
        {
            EntityId = entityId;
        }

        /// <summary>The id of the entity.</summary>
        public int EntityId { get; }
    }

    /// <summary>
    /// Names an occurrence that was removed.
    /// </summary>
    public class RemoveOccurrenceEventArgs : EntityIdEventArgs
    {
        /// <summary>Creates the arguments for a removed occurrence.</summary>
        public RemoveOccurrenceEventArgs(int entityId)
            : base(entityId)
        {
        }
    }
}
