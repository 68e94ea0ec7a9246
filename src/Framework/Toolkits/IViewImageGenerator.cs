using System.Collections.Generic;
using System.Drawing;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;

namespace Selmevex.Core.Framework.Toolkits
{
    /// <summary>
    /// Draws images of named views and process steps.
    /// </summary>
    public interface IViewImageGenerator
    {
        /// <summary>
        /// Returns an image of the view.
        /// </summary>
        Bitmap GenerateImage(INamedView view);

        /// <summary>
        /// Returns an image of a process step: the occurrences built out so far and the step's scene info.
        /// </summary>
        Bitmap GenerateImageForProcessStep(IEnumerable<int> occurrenceIdsInBuildout, ProcessStepEvaluatedAdditionalSceneInfo additionalSceneInfo);
    }
}
