using System.Collections.Generic;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.CommandSets
{
    /// <summary>
    /// What a process step's scene shows besides its build-out, resolved to occurrences.
    /// </summary>
    public class ProcessStepEvaluatedAdditionalSceneInfo
    {
        /// <summary>The camera of the step.</summary>
        public ICameraSettings CameraSettings { get; set; }

        /// <summary>Occurrences shown with their descendants.</summary>
        public ICadOccurrence[] VisibleChildOccurrences { get; set; } = new ICadOccurrence[0];

        /// <summary>Where the step puts occurrences.</summary>
        public Dictionary<ICadOccurrence, ProcessStepPlacement> PlacementInfo { get; set; } = new Dictionary<ICadOccurrence, ProcessStepPlacement>();

        /// <summary>The colours the step gives part occurrences.</summary>
        public Dictionary<ICadPartOccurrence, Color4f> ColorInfo { get; set; } = new Dictionary<ICadPartOccurrence, Color4f>();
    }

    /// <summary>
    /// Where a process step puts an occurrence, with the placement its animation uses.
    /// </summary>
    public class ProcessStepPlacement : OccurrencePlacement
    {
        /// <summary>The placement during the step's animation.</summary>
        public Matrix4x4 AnimationPlacement { get; set; } = new Matrix4x4();

        /// <summary>The coordinate system of the animation placement.</summary>
        public Matrix4x4 AnimationCoordinateSystem { get; set; } = new Matrix4x4();
    }
}
