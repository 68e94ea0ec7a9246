namespace Selmevex.Core.Framework.Documents.Animation
{
    /// <summary>
    /// The id of an animation sequence; equal values are equal ids.
    /// </summary>
    public sealed class AnimationSequenceId
    {
        private readonly int m_value;

        /// <summary>Creates an id.</summary>
        public AnimationSequenceId(int value)
        {
            m_value = value;
        }

        public override bool Equals(object obj)
        {
            return obj is AnimationSequenceId other && other.m_value == m_value;
        }

        public override int GetHashCode()
        {
            return m_value;
        }
    }
}
