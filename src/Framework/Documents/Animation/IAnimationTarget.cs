namespace Selmevex.Core.Framework.Documents.Animation
{
    /// <summary>
    /// What an animation plays on, e.g. a renderer or an image writer.
    /// </summary>
    public interface IAnimationTarget
    {
        /// <summary>Called once before the first update.</summary>
        void StartAnimation(IEvaluatedAnimationSequence sequence);

        /// <summary>Called once after the last update, or when playing is cut short (false).</summary>
        void StopAnimation(bool successful);

        /// <summary>
        /// Shows the state time seconds into the move from startFrame to endFrame (null after the
        /// last frame); seekRequired is true when startFrame differs from the last update's.
        /// </summary>
        void UpdateAnimation(IEvaluatedAnimationFrame startFrame, double time, IEvaluatedAnimationFrame endFrame, bool seekRequired);
    }
}
