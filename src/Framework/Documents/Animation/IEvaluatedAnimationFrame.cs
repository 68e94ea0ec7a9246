using System.Collections.Generic;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents.Animation
{
    /// <summary>
    /// A frame of an animation: the state it shows and how long the move to the next frame takes.
    /// </summary>
    public interface IEvaluatedAnimationFrame
    {
        /// <summary>The view the frame was made from.</summary>
        INamedView OriginalView { get; }

        /// <summary>Seconds the move from this frame to the next takes (0 on the last).</summary>
        double Time { get; }

        /// <summary>The camera of the frame.</summary>
        ICameraSettings CameraSettings { get; }

        /// <summary>The entities hidden from this frame on.</summary>
        IEnumerable<ICadEntity> EntitiesToHide { get; }

        /// <summary>The entities shown from this frame on.</summary>
        IEnumerable<ICadEntity> EntitiesToShow { get; }

        /// <summary>The clipping planes of the frame.</summary>
        IEnumerable<Plane3d> ClippingPlanes { get; }

        /// <summary>The occurrences that move during the frame, with where from and to.</summary>
        IEnumerable<AnimationPlacementItem> PlacementData { get; }
    }

    /// <summary>
    /// A frame of an animation, built by setting its properties.
    /// </summary>
    public class EvaluatedAnimationFrame : IEvaluatedAnimationFrame
    {
        public INamedView OriginalView { get; set; }

        public double Time { get; set; }

        public ICameraSettings CameraSettings { get; set; }

        public List<ICadEntity> EntitiesToHide { get; set; } = new List<ICadEntity>();

        public List<ICadEntity> EntitiesToShow { get; set; } = new List<ICadEntity>();

        public List<Plane3d> ClippingPlanes { get; set; } = new List<Plane3d>();

        /// <summary>The occurrences that move during the frame.</summary>
        public List<AnimationPlacementItem> PlacementData { get; set; } = new List<AnimationPlacementItem>();

        IEnumerable<ICadEntity> IEvaluatedAnimationFrame.EntitiesToHide
        {
            get { return EntitiesToHide; }
        }

        IEnumerable<ICadEntity> IEvaluatedAnimationFrame.EntitiesToShow
        {
            get { return EntitiesToShow; }
        }

        IEnumerable<Plane3d> IEvaluatedAnimationFrame.ClippingPlanes
        {
            get { return ClippingPlanes; }
        }

        IEnumerable<AnimationPlacementItem> IEvaluatedAnimationFrame.PlacementData
        {
            get { return PlacementData; }
        }
    }

    /// <summary>
    /// An occurrence that moves during a frame: where it starts and where it ends.
    /// </summary>
    public class AnimationPlacementItem
    {
        /// <summary>The occurrence.</summary>
        public ICadOccurrence Occurrence { get; set; }

        /// <summary>The placement at the start of the frame.</summary>
        public OccurrencePlacement PlacementFrom { get; set; }

        /// <summary>The placement at the end of the frame.</summary>
        public OccurrencePlacement PlacementTo { get; set; }
    }
}
