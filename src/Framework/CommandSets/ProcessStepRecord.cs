using System.Collections.Generic;
using Selmevex.Core.Framework.DynamicObjectModel;

namespace Selmevex.Core.Framework.CommandSets
{
    /// <summary>
    /// A step of a process: the occurrences built out by it and what else its scene shows.
    /// </summary>
    public class ProcessStepRecord : IDynamicObject
    {
        /// <summary>The ids of the occurrences built out by this step.</summary>
        public List<int> OccurrenceIdsInBuildout { get; set; } = new List<int>();

        /// <summary>The camera, extra visible occurrences, placements and colours of the step, or null.</summary>
        public ProcessStepEvaluatedAdditionalSceneInfo AdditionalSceneInfo { get; set; }
    }
}
