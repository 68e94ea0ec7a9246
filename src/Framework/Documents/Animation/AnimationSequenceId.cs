namespace Selmevex.Core.Framework.Documents.Animation
{
    /// <summary>
    /// The id of an animation sequence; equal values are equal ids.
    /// </summary>
    public sealed class AnimationSequenceId
    {
        /// <summary>Creates an id.</summary>
        public AnimationSequenceId(int value)
        {
            Value = value;
        }

        /// <summary>The value.</summary>
        public int Value { get; }

        public override bool Equals(object obj)
        {
            return obj is AnimationSequenceId other && other.Value == Value;
        }

        public override int GetHashCode()
        {
            return Value;
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
