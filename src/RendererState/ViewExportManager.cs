using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Setting;
using Eltador.Integration;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.RendererApi.EltadorAPI;
using Eltador.Settings;
using Eltador.ViewModels;
using Eltador.ViewModels.AutoQaPerformance;
using Eltador.ViewModels.LightManagement;
using Eltador.ViewModels.Renderer;
using Eltador.ViewModels.ViewManagement;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.RendererHost.RendererState;

/// <summary>
/// Switches the renderer to a CAD view: re-exports geometry when required, otherwise only moves
/// camera and sun, then applies the view's linked presets. Only one export may run at a time.
/// </summary>
public class ViewExportManager(
	ICadRenderingSync cadRenderingSync,
	Func<ICadRenderingSession> getCadRenderingSession,
	IEltadorViewDataManager eltadorViewDataManager,
	VisualSettingsManager visualSettingsManager,
	IViewportContextProvider viewportContextProvider,
	INavigationState navigationState,
	IRendererCameraSetter cameraSetter,
	ISunSettingsUpdater sunSettingsUpdater,
	IRendererCameraSetter rendererCameraSetter,
	IEltadorCameraProjectionState eltadorCameraProjectionState,
	Lazy<IRendererSettingsUpdater> rendererSettingsUpdater,
	IRendererActiveDocumentObserver rendererActiveDocumentObserver,
	ISettingsDataProvider settingsDataProvider,
	ICadEnvironment cadEnvironment,
	ILogger logger,
	IAutoQaPerformanceLogger autoQaPerformanceLogger,
	ILightManagement lightManagement)
	: ObservableObject, IViewExportManager
{
	/// <summary>
	/// Camera moves made during an export go through an aggregation context opened on this setter,
	/// so that they are batched into one update.
	/// </summary>
	private readonly IRendererCameraSetter _cameraSetter = cameraSetter;
	private bool _isExportInProgress;
	private readonly Lock _lock = new();
	/// <summary>
	/// One entry per camera transition that has not yet finished; an export that does not await its
	/// transition leaves its scope here until the renderer completes the move.
	/// </summary>
	private readonly List<CameraTransitionScope> _cameraUpdateScopes = [];

	public bool IsExportInProgress
	{
		get => _isExportInProgress;
		private set => SetProperty(ref _isExportInProgress, value);
	}

	/// <summary>
	/// Gets a value indicating whether any camera update scopes are currently registered.
	/// </summary>
	public bool IsCameraUpdateInProgress =>
		_cameraUpdateScopes.Any();

	/// <summary>
	/// Returns the result of the final camera update, so callers can tell when the move has reached
	/// its target.
	/// </summary>
	public async Task<SetCameraResult> ExportViewAsyncAndAwaitCameraTransitionAsync(ICadView view)
	{
		return await ExportViewAsync(view, awaitCameraTransition: true);
	}

	public async Task ExportViewAsync(ICadView view)
	{
		await ExportViewAsync(view, awaitCameraTransition: false);
	}

	private async Task<SetCameraResult> ExportViewAsync(ICadView view, bool awaitCameraTransition)
	{
		// The flag is checked and set under the lock so that two concurrent calls cannot both
		// start an export; the second one throws.
		using (_lock.EnterScope())
		{
			if (IsExportInProgress)
			{
				throw new InvalidOperationException($"{nameof(ExportViewAsync)} cannot be called while an export is already in progress.");
			}
			IsExportInProgress = true;
		}

		// Stays default unless the camera transition is awaited.
		SetCameraResult setCameraResult = default;
		CameraTransitionScope cameraTransitionScope = null;
		// Set in the inner catch, where disposal of the scope is already chained to the pending
		// camera update, so the outer catch must not dispose it a second time.
		var dataExportStarted = false;

		using (_ = autoQaPerformanceLogger.StartEvent($"ViewSwitchTo_{view.Name}"))
		{
			try
			{
				// Preselect the view, so that the renderer will pick this up when it starts.
				// This is important for engineering material, which might have to be prepared before this view is exported.
				await cadRenderingSync.PreselectViewForNextStartAsync(view);

				// Disable mode, because navigation modes currently rely on view-specific settings that are about to be changed.
				// They will update when the new view is exported and the renderer re-reaches the Idle state.
				navigationState.ActiveMode = MovementMode.None;

				// Every path out of this block must call UpdateCameraAsync on this context, or the
				// queued camera moves are never sent.
				var cameraAggregationContext = _cameraSetter.OpenCameraAggregationContext();
				try
				{
					// Created before any camera move, so IsCameraUpdateInProgress turns true
					// before the renderer starts moving.
					cameraTransitionScope = new CameraTransitionScope(this);

					Camera camera;
					bool hasSunPosition;
					ViewSunPosition sunPosition;
					if (IsGeometryExportRequired(view.Document, viewportContextProvider.Context?.Document))
					{
						// Start exporting the view's geometry and settings.
						// This will exit the current state (or return right away if we're not finished with the run up yet) and trigger the export.
						var cadExport = getCadRenderingSession().ExportViewAsync(view);
						await cadExport;

						camera = await view.GetCameraAsync();
						hasSunPosition = eltadorViewDataManager.TryGetSunPosition(view, out sunPosition);
						// Not awaited; the camera update is collected by the aggregation context
						// and sent later through UpdateCameraAsync.
						_ = SetFullCameraAsync(camera);
					}
					else
					{
						// Update the sun position & camera but keep the current geometry & settings.
						camera = await view.GetCameraAsync();
						hasSunPosition = eltadorViewDataManager.TryGetSunPosition(view, out sunPosition);
						// Without stored sun data, the sun and location are taken from the view
						// itself; time data is sent below only when stored data exists.
						if (!hasSunPosition)
						{
							var setSunPosition = await view.GetSunPositionAsync();
							sunSettingsUpdater.SendSunAndLocation(SunPositionConverter.ToSunAndLocationSettings(setSunPosition), ignoreLiveUpdateState: true);
						}

						_ = SetFullCameraAsync(camera);

						await getCadRenderingSession().SetReportedViewAsync(view);

						// Notify our environment that we just switched the active view.
						if (!Equals(viewportContextProvider.Context?.View?.Name, view.Name))
						{
							// The context is assigned off the calling thread and is not awaited.
							_ = Task.Run(() => viewportContextProvider.Context = ViewportContext.CreateFromView(view));
						}
					}

					// Time setting will always be picked up, regardless of when received.
					if (hasSunPosition)
					{
						sunSettingsUpdater.SendTimeData(ViewSunPositionConverter.ToTimeData(sunPosition), ignoreLiveUpdateState: true);
					}

					// Apply the view's linked visual or lighting preset, if it has one.
					// Linked settings can be set afterwards if needed.
					await ApplyLinkedPresetAsync(view);

					ApplyLinkedLightPreset(view);

					// Sets the camera again after the presets are applied, because applying them
					// can reset camera settings.
					if (camera is OrthogonalCamera &&
						eltadorCameraProjectionState.IsInOrthographicMode)
					{
						// This is a bit dumb, but the looks command  might have reset some settings we don't want to be reset currently.
						_ = SetFullCameraAsync(camera);
					}

					if (awaitCameraTransition)
					{
						// Wait for the renderer to qualify the last camera update as target-reaching
						// and to stamp the final transition generation on it.
						setCameraResult = await cameraAggregationContext.UpdateCameraAsync();
						// Disposed only after the awaited update, so the in-progress flag covers
						// the whole transition.
						cameraTransitionScope.Dispose();
					}
					else
					{
						_ = cameraAggregationContext.UpdateCameraAsync().ContinueWith(_ => cameraTransitionScope.Dispose());
					}
				}
				catch
				{
					// Sends the queued camera moves even when the export fails, and releases the
					// scope once they have been sent.
					_ = cameraAggregationContext.UpdateCameraAsync().ContinueWith(_ => cameraTransitionScope?.Dispose());
					dataExportStarted = true;
					throw;
				}
			}
			catch (Exception ex)
			{
				// The exception is logged and not rethrown, so a failed export returns the default
				// SetCameraResult.
				logger.LogException(ex);
				if (!dataExportStarted)
				{
					cameraTransitionScope?.Dispose();
				}
			}
			finally
			{
				// Cleared on every path, including failure, so the next export is never blocked.
				IsExportInProgress = false;
			}
		}

		return setCameraResult;
	}

	/// <summary>
	/// Geometry is re-exported when the document changes, or on every switch when the per-view
	/// geometry setting is on and the CAD environment supports it.
	/// </summary>
	private bool IsGeometryExportRequired(ICadDocument newRendererDocument, ICadDocument currentRendererDocument = null)
	{
		// A null document from the viewport context falls back to the document the renderer
		// currently observes.
		currentRendererDocument ??= rendererActiveDocumentObserver.Source;

		// - The document is new: always update
		var isDocumentChanged = newRendererDocument != currentRendererDocument;

		var perViewExportSettingActive =
			cadEnvironment.IsPerViewGeometrySupported() &&
			settingsDataProvider.CurrentSettingsData.GetValue<ExportViewGeometryWithinSameProject, bool>();
		return isDocumentChanged || perViewExportSettingActive;
	}

	private Task<SetCameraResult> SetFullCameraAsync(Camera camera)
	{
		// Projection, movement and calibration fields are dropped, so only pose-related camera
		// data is sent.
		var cameraParams = camera
			.ToCameraParams()
			.WithoutFields(
				CameraFlags.ProjectionMode |
				CameraFlags.CameraMovement |
				CameraFlags.ImageCalibration
			);

		var transitionFlags = CameraTransitionFlags.TransitionToNewLocation | CameraTransitionFlags.IncludeFriction;

		// In QA mode the camera jumps straight to the target without an animated transition.
		if (EnvironmentVariables.QaMode)
		{
			transitionFlags = CameraTransitionFlags.None;
		}

		return rendererCameraSetter.SetAsync(cameraParams, transitionFlags);
	}

	private async Task ApplyLinkedPresetAsync(ICadView view)
	{
		if (eltadorViewDataManager.TryGetLinkedSettingsName(view, out var presetName))
		{
			await visualSettingsManager.SetActivePresetByNameAsync(presetName);
		}
		
		// Applied even when no preset is linked, so the current visual camera settings are still
		// sent.
		rendererSettingsUpdater.Value.ApplySettings(SettingsGroups.Visual_Camera);
	}

	private void ApplyLinkedLightPreset(ICadView view)
	{
		if (eltadorViewDataManager.TryGetLinkedLightPreset(view, out var presetReference))
		{
			lightManagement.ApplyPreset(presetReference.Id);
		}
		else
		{
			// A view without a linked light preset resets lighting to the defaults, so lights from
			// the previous view do not carry over.
			lightManagement.ApplyDefaults();
		}

		rendererSettingsUpdater.Value.ApplySettings(SettingsGroups.Visual_Camera);
	}

	/// <summary>
	/// Represents a camera transition operation and updates the availability of camera update status.
	/// </summary>
	private sealed class CameraTransitionScope : IDisposable
	{
		private readonly ViewExportManager _owner;

		public CameraTransitionScope(ViewExportManager owner)
		{
			_owner = owner;
			using (_owner._lock.EnterScope())
			{
				_owner._cameraUpdateScopes.Add(this);
				// The property change is raised only when the first scope is added and when the
				// last one is removed.
				if (_owner._cameraUpdateScopes.Count == 1)
				{
					_owner.RaisePropertyChanged(nameof(IsCameraUpdateInProgress));
				}
			}
		}
		
		public void Dispose()
		{
			using (_owner._lock.EnterScope())
			{
				// Remove returns false when the scope was already disposed, so disposing it twice
				// raises nothing.
				if (_owner._cameraUpdateScopes.Remove(this) && !_owner._cameraUpdateScopes.Any())
				{
					_owner.RaisePropertyChanged(nameof(IsCameraUpdateInProgress));
				}
			}
		}
	}
}
