using Selmevex.Core.Framework;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Toolkits;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using CustomEventArgs = Selmevex.Core.Framework.Utility.CustomEventArgs;

namespace Selmevex.Core.Component.Render.Implementation.Toolkits
{
	/// <summary>
	/// This tool can be used for generating images without a visible render canvas, e.g.
	/// for thumbnails of simulation states.
	///
	/// It is an IDisposable - you must wrap its usage in a using(var helper = new RenderImageGeneratorTool(...)) { ...};
	/// clause so that it can clean up after itself.
	/// </summary>
	public class RenderImageGeneratorTool : IDisposable
	{
		IRenderer m_renderer;

		/// <summary>
		/// Saved renderer settings state for the duration of drawing this image
		/// </summary>
		readonly RenderSettings m_originalRenderSettings;

		readonly bool m_restoreDefaultColors;
		readonly bool m_suppressPreserveAspectRatio;
		int m_width;
		int m_height;
		readonly int m_finalWidth;
		readonly int m_finalHeight;
		/// <summary>
		/// Factor by which small images are oversampled before being scaled down to the requested
		/// size.
		/// </summary>
		private const int m_suppressPreserveAspectEnhancementAmount = 4;
		Color m_backgroundColor;
		readonly RenderMode m_renderMode;
		readonly Color m_crossSectionCapColor;
		private readonly ERenderMode m_screenMode;
		private readonly bool m_pmiInFront;
		private readonly ReducedPointFont m_pointFont;
		private readonly bool m_removeUndesiredIllustrationLines;

		/// <summary>
		/// Creates a new instance, capable of rendering images.
		/// Throws if no render target can be created.
		/// </summary>
		/// <param name="restoreToDefaultColors">whether to try to restore the model to its default colors after drawing an image</param>
		/// <param name="width">exactly how large the output bitmaps should be</param>
		public RenderImageGeneratorTool(bool restoreToDefaultColors, int width, int height,
			ERenderMode screenMode, IRenderToolkit toolkit, Color backgroundColor,
			Color crossSectionCapColor, RenderMode renderMode,
			bool pmiInFront, ReducedPointFont pointFont, bool removeUndesiredIllustrationLines)
		{
			int largestSize = Math.Max(width, height);
			// Requests of 300 px or less on the larger side are rendered larger and then
			// downscaled.
			m_suppressPreserveAspectRatio = largestSize <= 300;
			m_width = m_finalWidth = width;
			m_height = m_finalHeight = height;
			m_backgroundColor = backgroundColor;
			m_renderMode = renderMode;
			m_crossSectionCapColor = crossSectionCapColor;
			m_screenMode = screenMode;
			m_restoreDefaultColors = restoreToDefaultColors;
			m_pmiInFront = pmiInFront;
			m_pointFont = pointFont;
			m_removeUndesiredIllustrationLines = removeUndesiredIllustrationLines;

			if (m_suppressPreserveAspectRatio)
			{
				// Example: a 200x150 request renders at 800x600 and is resized back to 200x150 in
				// RedrawAndCaptureImage.
				m_width = width * m_suppressPreserveAspectEnhancementAmount;
				m_height = height * m_suppressPreserveAspectEnhancementAmount;
			}

			m_renderer = new RenderTargetFactory().ExecuteTool();
			if (m_renderer != null)
			{
				// The toolkit is pointed at this offscreen target before any scene state is
				// prepared on it.
				toolkit.RenderTarget = m_renderer;
				m_renderer.PrepareSceneGraphStateForImageCapture(m_restoreDefaultColors, m_width, m_height,
					m_screenMode, m_backgroundColor, m_crossSectionCapColor, m_renderMode, m_pmiInFront, m_pointFont, removeUndesiredIllustrationLines);

				//Save the current render settings, then set wireframe and transparency setting (for safety)
				m_originalRenderSettings = m_renderer.GetRenderSettings();
				m_renderer.SetRenderSettings(new RenderSettings()
				{
					Wireframe = false,
					Transparent = false,
				});
			}
			else
			{
				// A null render target is the only failure handled; the instance is never created
				// without a renderer.
				throw new ApplicationException("Unable to generate images. Make sure you are not using this over Remote Desktop, and make sure your graphics card supports OpenGL 3.0 and you have the latest graphics drivers installed.");
			}
		}

		private void SetOrthoCamera(INamedView namedView, ICadDocument cadDocument)
		{
			if (namedView != null && cadDocument != null)
			{
				var product = cadDocument.GetProduct();
				// Flashing is cleared first so no highlight state leaks into the colours and
				// visibility applied after it.
				ResetOccurrences(namedView, product); //note: must be done before the other things

				SetColors(namedView, cadDocument);
				SetVisibility(namedView, cadDocument);
				SetPlacements(namedView, product);
				// Camera is set after placements, so it sees the occurrences in their saved
				// positions.
				SetCamera(namedView);
				SetClippingPlanes(namedView.ClippingPlanes);
				SetClippingPlaneInfo(namedView);
				m_renderer.SetRenderMode(namedView.RenderMode);
			}
			else
			{
				// this is a backup plan if there aren't any views saved with the part... we want to make sure the path still creates an image and always be in shaded mode.
				m_renderer.SetCameraProjectionMode(EViewProjectionMode.Orthographic);
				m_renderer.SetRenderMode(RenderMode.Shaded);
			}
		}

		/// <summary>
		/// Given a cad document, creates a thumbnail image at the desired resolution
		/// and returns it.
		/// </summary>
		/// <param name="cadDocument">the document to visualize</param>
		public Bitmap ExecuteTool(INamedView namedView, ICadDocument cadDocument)
		{
			SetOrthoCamera(namedView, cadDocument);
			return RedrawAndCaptureImage();
		}

		public Bitmap GenerateImageForProcessStep(IEnumerable<int> occurrenceIdsInBuildout, ProcessStepEvaluatedAdditionalSceneInfo additionalSceneInfo,
			ICadProduct product)
		{
			Bitmap ret = null;

			if (product != null)
			{
				// Placements from any earlier step are cleared so each step image starts from the
				// unmoved product.
				m_renderer.ResetPlacementMultiple(true, product.Occurrences.Select(co => co.Id).ToList(), true);
				// Hides the whole product, then shows only the occurrences in this build-out,
				// without their descendants.
				m_renderer.HideThenShowObjects(new List<int> { product.RootOccurrence.Id }, occurrenceIdsInBuildout.ToList(), false, EHideShowMode.apply_show_except_descendents);

				if (additionalSceneInfo != null)
				{
					m_renderer.SetCameraWithSettings(additionalSceneInfo.CameraSettings);

					// Child occurrences listed here are shown along with their descendants, on top
					// of the build-out set.
					if (additionalSceneInfo.VisibleChildOccurrences.Length > 0)
					{
						m_renderer.SetObjectVisibility(additionalSceneInfo.VisibleChildOccurrences.Select((o) => o.Id).ToList(), EHideShowMode.apply_show_and_descendents, false);
					}

					// These five lists are built from the same enumeration, so index i in each
					// refers to the same occurrence.
					var occ = additionalSceneInfo.PlacementInfo.Select(co => co.Key.Id).ToList();
					var plc = additionalSceneInfo.PlacementInfo.Select(co => co.Value.Placement).ToList();
					var cs = additionalSceneInfo.PlacementInfo.Select(co => co.Value.CoordinateSystem).ToList();
					var animPlc = additionalSceneInfo.PlacementInfo.Select(co => co.Value.AnimationPlacement).ToList();
					var animCs = additionalSceneInfo.PlacementInfo.Select(co => co.Value.AnimationCoordinateSystem).ToList();
					m_renderer.SetPlacements(occ, plc);
					m_renderer.SetCoordinateSystems(occ, cs);
					m_renderer.SetAnimationPlacements(occ, animPlc);
					m_renderer.SetAnimationCoordinateSystems(occ, animCs);

					foreach (var colorInfo in additionalSceneInfo.ColorInfo)
					{
						// Colour overrides change document objects, not just the renderer, and
						// stay set after the image is taken.
						colorInfo.Key.ViewOverrideColor = colorInfo.Value;
						colorInfo.Key.NotifyObservers(null, CustomEventArgs.DocUpdateType.ViewOverrideAppearance);
					}
				}

				ret = RedrawAndCaptureImage();
			}

			// Null when product is null; no image is rendered in that case.
			return ret;
		}

		private void UpdateSceneGraph()
		{
			m_renderer.UpdateSceneGraphStateForImageCapture(m_restoreDefaultColors, m_width, m_height,
					m_screenMode, m_backgroundColor, m_crossSectionCapColor, m_renderMode, m_pmiInFront, m_pointFont, m_removeUndesiredIllustrationLines);
		}

		/// <summary>
		/// Redraws the scene using the current camera settings and then captures
		/// an image from whatever is on screen.
		/// </summary>
		/// <returns>the captured image, e.g. for thumbnail contexts</returns>
		public Bitmap RedrawAndCaptureImage()
		{
			UpdateSceneGraph();
			// Full detail is forced so the capture does not get a reduced-detail frame.
			m_renderer.SetForceRenderDetails(true);
			// Waits for the renderer to finish pending work so the capture shows the state just
			// set.
			m_renderer.SyncRendererForTest();

			if (!m_suppressPreserveAspectRatio)
			{
				return m_renderer.CaptureImage();
			}
			else
			{
				// Oversampled capture is scaled back to the size asked for in the constructor.
				return ImageHelpers.Resize(m_renderer.CaptureImage(), m_finalWidth, m_finalHeight, PixelFormat.Format32bppArgb);
			}
		}

		/// <summary>
		/// Choose what camera angle will be used for thumbnail generation.
		/// </summary>
		public void SetCamera(ICameraSettings cameraSettings)
		{
			m_renderer.SetCameraWithSettings(cameraSettings);
		}

		/// <summary>
		/// Resets the flashing effect on all part occurrences.
		/// </summary>
		private void ResetOccurrences(INamedView namedView, ICadProduct product)
		{
			foreach (var occ in product.Occurrences.OfType<ICadPartOccurrence>())
			{
				occ.ViewFlashing = false;
				occ.NotifyObservers(occ.Id, CustomEventArgs.DocUpdateType.ViewFlashing);
			}
		}

		private void SetColors(INamedView namedView, ICadDocument cadDocument)
		{
			var product = cadDocument.GetProduct();
			// Collects each occurrence whose appearance changed, keyed by Id so each one is
			// notified only once.
			var occurrenceDic = new Dictionary<int, ICadPartOccurrence>();
			//Clear color override
			foreach (var occ in product.Occurrences.OfType<ICadPartOccurrence>())
			{
				// Earlier overrides are removed first, so parts not in the view's maps return to
				// their own colour.
				if (occ.ViewOverrideColor != null)
				{
					occ.ViewOverrideColor = null;

					if (!occurrenceDic.ContainsKey(occ.Id))
					{
						occurrenceDic.Add(occ.Id, occ);
					}
				}

				if (occ.QueryViewOverrideOpacity != null)
				{
					occ.QueryViewOverrideOpacity = null;

					if (!occurrenceDic.ContainsKey(occ.Id))
					{
						occurrenceDic.Add(occ.Id, occ);
					}
				}
			}

			//Create color override
			var colorMap = EvaluatedNamedView.BuildNewColorOverrideMap(cadDocument, namedView, false);
			if (colorMap != null)
			{
				foreach (var colorKVP in colorMap)
				{
					// The map keys are cast to part occurrences; a key of another type throws
					// here.
					SetColorForOcc((ICadPartOccurrence)colorKVP.Key, occurrenceDic, colorKVP.Value);
				}
			}

			var opacityMap = EvaluatedNamedView.BuildNewOpacityOverrideMap(cadDocument, namedView, false);
			if (opacityMap != null)
			{
				foreach (var opacityKVP in opacityMap)
				{
					SetTransparencyForOcc((ICadPartOccurrence)opacityKVP.Key, occurrenceDic, opacityKVP.Value);
				}
			}

			// Observers are notified only after all colour and opacity changes are made.
			if (occurrenceDic.Count > 0)
			{
				foreach (var occurrence in occurrenceDic.Values)
				{
					occurrence.NotifyObservers(null, CustomEventArgs.DocUpdateType.ViewOverrideAppearance);
				}
			}
		}

		private void SetColorForOcc(ICadPartOccurrence occ, Dictionary<int, ICadPartOccurrence> occurrenceDic, Color4f color)
		{
			occ.ViewOverrideColor = color;

			if (!occurrenceDic.ContainsKey(occ.Id))
			{
				occurrenceDic.Add(occ.Id, occ);
			}
		}

		private void SetTransparencyForOcc(ICadPartOccurrence occ, Dictionary<int, ICadPartOccurrence> occurrenceDic, float transparency)
		{
			occ.QueryViewOverrideOpacity = transparency;

			if (!occurrenceDic.ContainsKey(occ.Id))
			{
				occurrenceDic.Add(occ.Id, occ);
			}
		}

		private void SetPlacements(INamedView namedView, ICadProduct product)
		{
			//clear previous placement overrides since we want to set it exactly how the viewState was saved (no residual placements)
			m_renderer.ResetPlacementMultiple(true, product.Occurrences.Select(co => co.Id).ToList(), true);

			var occurrenceIds = new List<int>();
			var placements = new List<Matrix4x4>();
			var coordinateSystems = new List<Matrix4x4>();
			foreach (var placementItem in namedView.Placement)
			{
				// View placements are keyed by fingerprint; entries with no matching occurrence
				// are skipped.
				var occ = product.FindOccurrenceByFingerprint(placementItem.Key);

				if (occ != null)
				{
					// The three lists are filled together so their indices stay aligned for the
					// renderer.
					occurrenceIds.Add(occ.Id);
					placements.Add(placementItem.Value.Placement);
					coordinateSystems.Add(placementItem.Value.CoordinateSystem);
				}
			}

			//Now it is applied!
			m_renderer.SetPlacements(occurrenceIds, placements);
			m_renderer.SetCoordinateSystems(occurrenceIds, coordinateSystems);
		}

		/// <summary>
		/// Hide or show entities from the currently visible set.
		/// </summary>
		private void SetVisibility(INamedView namedView, ICadDocument cadDocument)
		{
			//first hide everything to establish foundation
			m_renderer.SetObjectVisibility(cadDocument.GetProduct().RootOccurrence.Id, EHideShowMode.apply_hide_and_descendents, true);

			var mode = EHideShowMode.apply_show_except_descendents;
			//in the renderer, applying show to a body will cause all child parts to be shown as well - but this isn't what the desgin session does
			m_renderer.IncludeBodyOccurrencesWithPartOccurrencesWhenApplyingShow(false);
			HashSet<ICadEntity> unionOfRawEntities = EntityVisibilityMap.GetUnionOfRawViewEntities(cadDocument, namedView.EntitiesToShow, namedView.Queries, new Dictionary<int, ICadOccurrence[]>());
			m_renderer.SetObjectVisibility(unionOfRawEntities.Select(e => e.Id).ToList(), mode, false);
			m_renderer.IncludeBodyOccurrencesWithPartOccurrencesWhenApplyingShow(true);
		}

		/// <summary>
		/// Hides a list of ICadEntities via the renderer.
		/// </summary>
		public void HideEntities(IEnumerable<ICadEntity> entities)
		{
			m_renderer.SetObjectVisibility(entities.Select(e => e.Id).ToList(), EHideShowMode.apply_hide_and_descendents, true);
		}

		public void ShowEntities(IEnumerable<ICadEntity> entities)
		{
			m_renderer.SetObjectVisibility(entities.Select(e => e.Id).ToList(), EHideShowMode.apply_show_except_descendents, true);
		}

		/// <summary>
		/// Change the coordinate system of an occurrence.
		/// </summary>
		public void SetCoordinateSystem(int occurenceId,
			Matrix4x4 coordinateSystem)
		{
			m_renderer.SetCoordinateSystems(new List<int> { occurenceId }, new List<Matrix4x4> { coordinateSystem });
		}

		/// <summary>
		/// Sets the placement orientation of an occurrence.
		/// </summary>
		/// <param name="occurenceId">Id of the ICadEntity</param>
		public void SetPlacement(int occurenceId,
			Matrix4x4 placement)
		{
			m_renderer.SetPlacements(new List<int> { occurenceId }, new List<Matrix4x4> { placement });
		}

		/// <summary>
		/// Set the renderer's clipping planes.
		/// </summary>
		public void SetClippingPlanes(IEnumerable<Plane3d> clippingPlanes)
		{
			m_renderer.SetClippingPlanes(clippingPlanes.ToList());
		}

		/// <summary>
		/// Sets the clipping plane info for this Named View.
		/// </summary>
		private void SetClippingPlaneInfo(INamedView namedView)
		{
			if (namedView.ClippingPlaneInfo != null)
			{
				m_renderer.SetBoxClippingPlaneInfo(namedView.ClippingPlaneInfo);

				// Assumes enabled holds at least six entries, one for each box face.
				SetClippingPlaneByIndex(0, namedView.ClippingPlaneInfo.enabled[0]);
				SetClippingPlaneByIndex(1, namedView.ClippingPlaneInfo.enabled[1]);
				SetClippingPlaneByIndex(2, namedView.ClippingPlaneInfo.enabled[2]);
				SetClippingPlaneByIndex(3, namedView.ClippingPlaneInfo.enabled[3]);
				SetClippingPlaneByIndex(4, namedView.ClippingPlaneInfo.enabled[4]);
				SetClippingPlaneByIndex(5, namedView.ClippingPlaneInfo.enabled[5]);
			}
			else
			{
				// If the info is null, ensure that the existing renderer state is cleared.
				m_renderer.ClearBoxClippingPlaneInfo();
			}
		}

		/// <summary>
		/// Sets the clipping plane enable state if it is different than the current state
		/// </summary>
		private void SetClippingPlaneByIndex(int planeIndex, bool enabled)
		{
			// The renderer is only called when a plane's state really changes.
			var isCurrentlyEnabled = m_renderer.ClippingPlaneIsEnabled(planeIndex);
			if (isCurrentlyEnabled != enabled)
			{
				m_renderer.SetClippingPlaneEnabled(planeIndex, enabled);
			}
		}

		/// <summary>
		/// Restores the saved settings back to their original state.
		/// </summary>
		public void Dispose()
		{
			if (m_renderer != null)
			{
				// Settings go back before the scene graph is restored, the reverse of the setup
				// order in the constructor.
				m_renderer.SetRenderSettings(m_originalRenderSettings);
				m_renderer.RestoreSceneGraphStateAfterImageCapture();
				// Clearing the field makes a second Dispose do nothing.
				m_renderer = null;
			}
		}

		public void Resize(int width, int height)
		{
			// Sets the render size directly; the small-image oversampling factor is not reapplied,
			// while captures are still resized to the constructor size.
			m_width = width;
			m_height = height;
			m_renderer.Resize(width, height);
		}

		public Color BackgroundColor
		{
			get
			{
				return this.m_backgroundColor;
			}

			set
			{
				m_backgroundColor = value;
				// Top and bottom gradient colours are both set to one value, giving a flat
				// background.
				m_renderer.SetBackgroundGradientTopColor(value);
				m_renderer.SetBackgroundGradientBottomColor(value);
				m_renderer.Dirty();
			}
		}
	}
}
