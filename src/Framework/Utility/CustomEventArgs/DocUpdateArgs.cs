using System;
using System.Collections.Generic;

namespace Selmevex.Core.Framework.Utility.CustomEventArgs
{
    /// <summary>
    /// Tells what changed in a document and which entities it touched.
    /// </summary>
    public class DocUpdateArgs : EventArgs
    {
        /// <summary>Creates the arguments.</summary>
        public DocUpdateArgs(DocUpdateType updateType, int? ownerId, List<int> entityIds)
        {
            UpdateType = updateType;
            OwnerId = ownerId;
            EntityIds = entityIds;
        }

        /// <summary>What changed.</summary>
        public DocUpdateType UpdateType { get; }

        /// <summary>The owner of the changed entities, if any.</summary>
        public int? OwnerId { get; }

        /// <summary>The ids of the changed entities.</summary>
        public List<int> EntityIds { get; }
    }
}
