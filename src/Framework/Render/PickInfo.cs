namespace Selmevex.Core.Framework
{
    /// <summary>
    /// The kind of object a pick hit.
    /// </summary>
    public enum PickType
    {
        /// <summary>Nothing was hit.</summary>
        None,
        /// <summary>A part occurrence was hit.</summary>
        Part
    }

    /// <summary>
    /// The result of a pick; a new instance describes an empty pick.
    /// </summary>
    public class PickInfo
    {
        /// <summary>
        /// The kind of object hit.
        /// </summary>
        public PickType Type { get; set; }

        /// <summary>
        /// The id of the object hit, 0 for none.
        /// </summary>
        public int ObjectId { get; set; }

        /// <summary>
        /// The id of the owner of the object hit.
        /// </summary>
        public int OwnerId { get; set; }

        /// <summary>
        /// The pid of the face hit.
        /// </summary>
        public int Pid { get; set; }
    }
}
