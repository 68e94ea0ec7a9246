using System.Collections.Generic;
using System.Drawing;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Toolkits;
using Selmevex.Core.Framework.ToolKits;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework
{
    /// <summary>
    /// A renderer holding a scene built from a CAD document, its camera and its image capture.
    /// </summary>
    public interface IRenderer
    {
        #region Scene

        /// <summary>
        /// Builds the scene from the document's product.
        /// </summary>
        void BuildScene(ICadDocument document);

        /// <summary>
        /// Drops the current scene.
        /// </summary>
        void ClearScene();

        /// <summary>
        /// Brings the scene up to date with a change of the given entities.
        /// </summary>
        void UpdateScene(int? ownerId, List<int> entityIds, ICadDocument document, EUpdateSceneMode mode);

        /// <summary>
        /// Highlights or clears the highlight of an occurrence.
        /// </summary>
        void HighlightObject(int id, EHighlightMode mode, EHighlightStyle style, ICadProduct product);

        /// <summary>
        /// Picks the object under the given position of the window.
        /// </summary>
        PickInfo PickObject(EPickMode pickMode, int x, int y);

        #endregion

        #region Mouse

        /// <summary>Starts a pan drag.</summary>
        void SGMouseButtonDownPan(int x, int y);

        /// <summary>Starts a rotate drag.</summary>
        void SGMouseButtonDownRotate(int x, int y);

        /// <summary>Starts a zoom drag.</summary>
        void SGMouseButtonDownZoom(int x, int y);

        /// <summary>Starts a marquee drag.</summary>
        void SGMouseButtonDownMarquee(int x, int y);

        /// <summary>Moves the current drag.</summary>
        void SGMouseMove(int x, int y);

        /// <summary>Ends the current drag.</summary>
        void SGMouseButtonUp(int x, int y);

        #endregion

        #region Image capture

        /// <summary>
        /// Saves the state image capture replaces, then applies the capture settings.
        /// </summary>
        void PrepareSceneGraphStateForImageCapture(bool restoreDefaultColors, int width, int height,
            ERenderMode screenMode, Color backgroundColor, Color crossSectionCapColor, RenderMode renderMode,
            bool pmiInFront, ReducedPointFont pointFont, bool removeUndesiredIllustrationLines);

        /// <summary>
        /// Applies the capture settings again, without saving.
        /// </summary>
        void UpdateSceneGraphStateForImageCapture(bool restoreDefaultColors, int width, int height,
            ERenderMode screenMode, Color backgroundColor, Color crossSectionCapColor, RenderMode renderMode,
            bool pmiInFront, ReducedPointFont pointFont, bool removeUndesiredIllustrationLines);

        /// <summary>
        /// Puts back the state that PrepareSceneGraphStateForImageCapture replaced.
        /// </summary>
        void RestoreSceneGraphStateAfterImageCapture();

        /// <summary>
        /// Draws with full detail when set.
        /// </summary>
        void SetForceRenderDetails(bool force);

        /// <summary>
        /// Waits until the renderer has done all pending work.
        /// </summary>
        void SyncRendererForTest();

        /// <summary>
        /// Draws the scene and returns it as a new bitmap.
        /// </summary>
        Bitmap CaptureImage();

        #endregion

        #region Settings and camera

        /// <summary>Gets the current render settings.</summary>
        RenderSettings GetRenderSettings();

        /// <summary>Sets the render settings.</summary>
        void SetRenderSettings(RenderSettings settings);

        /// <summary>Sets the render mode.</summary>
        void SetRenderMode(RenderMode renderMode);

        /// <summary>Sets the camera projection.</summary>
        void SetCameraProjectionMode(EViewProjectionMode mode);

        /// <summary>Sets the camera.</summary>
        void SetCameraWithSettings(ICameraSettings settings);

        /// <summary>Sets the size of the image drawn.</summary>
        void Resize(int width, int height);

        /// <summary>Sets the top colour of the background gradient.</summary>
        void SetBackgroundGradientTopColor(Color color);

        /// <summary>Sets the bottom colour of the background gradient.</summary>
        void SetBackgroundGradientBottomColor(Color color);

        /// <summary>Marks the scene as needing a redraw.</summary>
        void Dirty();

        #endregion

        #region Visibility

        /// <summary>
        /// Hides or shows an occurrence.
        /// </summary>
        void SetObjectVisibility(int id, EHideShowMode mode, bool redraw);

        /// <summary>
        /// Hides or shows occurrences.
        /// </summary>
        void SetObjectVisibility(List<int> ids, EHideShowMode mode, bool redraw);

        /// <summary>
        /// Hides the first occurrences with their descendants, then shows the second ones.
        /// </summary>
        void HideThenShowObjects(List<int> hideIds, List<int> showIds, bool redraw, EHideShowMode showMode);

        /// <summary>
        /// Whether showing a part occurrence also shows its body occurrences.
        /// </summary>
        void IncludeBodyOccurrencesWithPartOccurrencesWhenApplyingShow(bool include);

        #endregion

        #region Placements

        /// <summary>
        /// Drops the placement overrides of the given occurrences.
        /// </summary>
        void ResetPlacementMultiple(bool resetPlacements, List<int> occurrenceIds, bool resetCoordinateSystems);

        /// <summary>Sets the placements of occurrences, index by index.</summary>
        void SetPlacements(List<int> occurrenceIds, List<Matrix4x4> placements);

        /// <summary>Sets the coordinate systems of occurrences, index by index.</summary>
        void SetCoordinateSystems(List<int> occurrenceIds, List<Matrix4x4> coordinateSystems);

        /// <summary>Sets the animation placements of occurrences, index by index.</summary>
        void SetAnimationPlacements(List<int> occurrenceIds, List<Matrix4x4> placements);

        /// <summary>Sets the animation coordinate systems of occurrences, index by index.</summary>
        void SetAnimationCoordinateSystems(List<int> occurrenceIds, List<Matrix4x4> coordinateSystems);

        #endregion

        #region Clipping

        /// <summary>Sets the clipping planes.</summary>
        void SetClippingPlanes(List<Plane3d> planes);

        /// <summary>Sets the clipping box info.</summary>
        void SetBoxClippingPlaneInfo(ClippingPlaneInfo info);

        /// <summary>Clears the clipping box info.</summary>
        void ClearBoxClippingPlaneInfo();

        /// <summary>Whether the clipping plane with that index is enabled.</summary>
        bool ClippingPlaneIsEnabled(int planeIndex);

        /// <summary>Enables or disables the clipping plane with that index.</summary>
        void SetClippingPlaneEnabled(int planeIndex, bool enabled);

        #endregion
    }
}
