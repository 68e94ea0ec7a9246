using System.Collections.Generic;

namespace Selmevex.Core.Framework.Documents.Animation
{
    /// <summary>
    /// An animation: its id and its frames in play order.
    /// </summary>
    public interface IEvaluatedAnimationSequence
    {
        /// <summary>The id.</summary>
        AnimationSequenceId Id { get; }

        /// <summary>The frames in play order.</summary>
        IReadOnlyList<IEvaluatedAnimationFrame> Frames { get; }
    }

    /// <summary>
    /// An animation. Create it with its id, fill Frames and store it with ICadProduct.AddAnimation.
    /// </summary>
    public class EvaluatedAnimationSequence : IEvaluatedAnimationSequence
    {
        /// <summary>Creates an empty animation.</summary>
        public EvaluatedAnimationSequence(AnimationSequenceId id)
        {
            Id = id;
        }

        public AnimationSequenceId Id { get; }

        public List<IEvaluatedAnimationFrame> Frames { get; } = new List<IEvaluatedAnimationFrame>();

        IReadOnlyList<IEvaluatedAnimationFrame> IEvaluatedAnimationSequence.Frames
        {
            get { return Frames; }
        }
    }
}
