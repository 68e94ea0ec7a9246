using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Toolkits
{
    /// <summary>
    /// The outcome of a pick.
    /// </summary>
    public interface IRenderPickToolOutputArgs : IOutputArgs
    {
        /// <summary>The id of the picked object, 0 for none.</summary>
        int ObjectId { get; }

        /// <summary>The id of the owner component.</summary>
        int OwnerId { get; }

        /// <summary>The pid of the picked object.</summary>
        int Pid { get; }

        /// <summary>The kind of object picked.</summary>
        PickType Type { get; }
    }
}
