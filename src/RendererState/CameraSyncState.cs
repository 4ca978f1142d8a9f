/*
 * Holds the camera values that the host application pushes into the renderer while camera sync is
 * active. SyncHostAppToEltador is true only when sync is requested, the capture API is available
 * or inactive, and no view export is running. Weak property-change handlers on the capture state
 * and the export manager re-raise its notification. SetCamera converts a host camera and, when
 * sync is active, records its projection overrides. Otherwise it reduces the camera to position
 * and roll-free orientation, and either way passes it to the renderer camera setter.
 * ResetCameraScope batches the overrides' change notifications.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Eltador.Cad.Views;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Setting.Observable;
using Eltador.RendererApi;
using Eltador.RendererApi.EltadorAPI;
using Eltador.ViewModels.Renderer;
using Eltador.ViewModels.ViewManagement;
using GlmSharp;
using ICameraAggregationContext = Eltador.Settings.ICameraAggregationContext;

namespace Eltador.RendererHost.RendererState;

public class CameraSyncState : ObservableObject, ICameraSyncState, INotifyPropertyChanged
{
	private readonly IApiCaptureState _apiCaptureState;
	private readonly IRendererCameraSetter _rendererCameraSetter;
	/// <summary>
	/// Number of open ResetCameraScope instances. While it is above zero, the Overwritten* setters
	/// store values without raising notifications.
	/// </summary>
	private int _currentScopes;
	private readonly IViewExportManager _viewExportManager;
	private bool _syncHostAppToEltadorRequested;
	private FieldOfView? _overwrittenFieldOfView;
	private bool? _overwrittenTwoPointPerspective;
	private vec4? _overwrittenOrthographicWindow;

	/// <summary>
	/// A capture blocks sync only when the API is unavailable and its state is something other than
	/// Inactive.
	/// </summary>
	private bool NoSyncBlockingCaptureProcessRunning => _apiCaptureState.IsAvailable || _apiCaptureState.State == CaptureStates.Inactive;

	public bool SyncHostAppToEltador => SyncHostAppToEltadorRequested && NoSyncBlockingCaptureProcessRunning && !_viewExportManager.IsExportInProgress;

	/// <summary>
	/// This is not a constructor parameter, so it must be set in an object initializer.
	/// SyncHostAppToEltador reads it whenever sync is requested, and the export-progress
	/// subscription is made here.
	/// </summary>
	public IViewExportManager ViewExportManager
	{
		get => _viewExportManager;
		init
		{
			_viewExportManager = value;
			PropertyChangedWeakEventManager.AddHandler(_viewExportManager, OnSyncHostAppToEltadorChanged, this, nameof(IViewExportManager.IsExportInProgress));
		}
	}

	public bool SyncHostAppToEltadorRequested
	{
		get
		{
			return _syncHostAppToEltadorRequested;
		}

		set
		{
			// SetProperty returns true only on an actual change, so assigning the same value does
			// nothing. A change always alters the derived SyncHostAppToEltador too, hence the
			// second notification.
			if (SetProperty(ref _syncHostAppToEltadorRequested, value, "SyncHostAppToEltadorRequested"))
			{
				RaisePropertyChanged("SyncHostAppToEltador");
				if (!value)
					//User switched off Force Camera Sync -> roll needs to be cleared from current camera.
				{
					_rendererCameraSetter.StripRollFromCurrentCamera(CameraTransitionFlags.InterruptTransitions);
				}
				// Overrides are also cleared when sync is requested while a capture or an export
				// blocks it. Switching sync off both strips roll and clears the overrides.
				if (!SyncHostAppToEltador)
				{
					ResetCameraSync();
				}
			}
		}
	}

	public CameraSyncState(IApiCaptureState apiCaptureState, IRendererCameraSetter rendererCameraSetter)
	{
		this._apiCaptureState = apiCaptureState;
		this._rendererCameraSetter = rendererCameraSetter;
		PropertyChangedWeakEventManager.AddHandler(_apiCaptureState, OnSyncHostAppToEltadorChanged, this, nameof(IApiCaptureState.IsAvailable), nameof(IApiCaptureState.State));
	}

	private void OnSyncHostAppToEltadorChanged(object? sender, PropertyChangedEventArgs e)
	{
		RaisePropertyChanged("SyncHostAppToEltador");
	}

	/// <summary>
	/// The three nulls are stored inside a scope, so listeners hear of them once, when the
	/// outermost scope ends. When this runs inside UpdateCameraSync's scope, that happens only
	/// after the new values are set.
	/// </summary>
	private void ResetCameraSync()
	{
		using (new ResetCameraScope(this))
		{
			OverwrittenFieldOfView = null;
			OverwrittenTwoPointPerspective = null;
			OverwrittenOrthographicWindow = null;
		}
	}

	/// <summary>
	/// The getter returns null while sync is inactive, even if a value is stored. Stored values
	/// last until ResetCameraSync clears them.
	/// </summary>
	public virtual FieldOfView? OverwrittenFieldOfView
	{
		get
		{
			if (!SyncHostAppToEltador)
			{
				return null;
			}
			return _overwrittenFieldOfView;
		}

		private set
		{
			SetPropertyWithScope(ref _overwrittenFieldOfView, value);
		}
	}

	public virtual bool? OverwrittenTwoPointPerspective
	{
		get
		{
			if (!SyncHostAppToEltador)
			{
				return null;
			}
			return _overwrittenTwoPointPerspective;
		}

		private set
		{
			SetPropertyWithScope(ref _overwrittenTwoPointPerspective, value);
		}
	}

	public virtual vec4? OverwrittenOrthographicWindow
	{
		get
		{
			if (!SyncHostAppToEltador)
			{
				return null;
			}
			return _overwrittenOrthographicWindow;
		}

		private set
		{
			SetPropertyWithScope(ref _overwrittenOrthographicWindow, value);
		}
	}

	/// <summary>
	/// The counter is updated with Interlocked. Only the Dispose that brings it back to zero raises
	/// changes for all three overrides, whether or not they changed. Example: UpdateCameraSync
	/// opens one scope and ResetCameraSync a second. The inner dispose leaves 1 and raises nothing;
	/// the outer one leaves 0 and raises three notifications.
	/// </summary>
	private sealed class ResetCameraScope : IDisposable
	{
		private readonly CameraSyncState _owner;

		public ResetCameraScope(CameraSyncState owner)
		{
			_owner = owner;
			Interlocked.Increment(ref _owner._currentScopes);
		}

		public void Dispose()
		{
			if (Interlocked.Decrement(ref _owner._currentScopes) == 0)
			{
				_owner.RaisePropertyChanged(nameof(OverwrittenFieldOfView));
				_owner.RaisePropertyChanged(nameof(OverwrittenTwoPointPerspective));
				_owner.RaisePropertyChanged(nameof(OverwrittenOrthographicWindow));
			}
		}
	}

	/// <summary>
	/// With sync active, running transitions are interrupted. QA mode replaces any flags with
	/// NoTransition.
	/// </summary>
	public void SetCamera(Camera camera, CameraTransitionFlags transitionFlags)
	{
		CameraParams cameraParams = camera.ToCameraParams();

		if (SyncHostAppToEltador)
		{
			UpdateCameraSync(cameraParams);
			transitionFlags |= CameraTransitionFlags.InterruptTransitions;
		}
		else
		{
			cameraParams = GetPlainCamera(cameraParams);
		}

		if (EnvironmentVariables.QaMode)
		{
			transitionFlags = CameraTransitionFlags.NoTransition;
		}
		_rendererCameraSetter.Set(cameraParams, transitionFlags);
	}

	/// <summary>
	/// Only position and the orientation with roll removed (tolerance 1e-08) are copied, plus the
	/// window for orthographic input. Every other field keeps the value of a new CameraParams.
	/// </summary>
	private static CameraParams GetPlainCamera(CameraParams cameraParams)
	{
		CameraParams plainCamera = new()
		{
			Position = cameraParams.Position,
			Orientation = (quat)Calculator.RemoveRoll((dquat)cameraParams.Orientation, 1e-08)
		};
		if (cameraParams.ProjectionType == ProjectionType.Orthographic)
		{
			plainCamera.OrthoWindow = cameraParams.OrthoWindow;
		}

		return plainCamera;
	}

	/// <summary>
	/// Overrides are cleared and rewritten inside one scope, so listeners see one notification per
	/// property after all are set. For perspective, only fields flagged in ActiveFields are
	/// recorded. The aggregation context then pushes the update and waits for it before it is
	/// disposed.
	/// </summary>
	private void UpdateCameraSync(CameraParams camera)
	{
		using (ICameraAggregationContext cameraAggregationContext = _rendererCameraSetter.OpenCameraAggregationContext())
		{
			using (new ResetCameraScope(this))
			{
				ResetCameraSync();
				if (camera.ProjectionType == ProjectionType.Orthographic)
				{
					OverwrittenOrthographicWindow = camera.OrthoWindow;
				}
				else
				{
					if (camera.ActiveFields.HasFlag(CameraFlags.TwoPoint))
					{
						OverwrittenTwoPointPerspective = camera.TwoPoint;
					}
					if (camera.ActiveFields.HasFlag(CameraFlags.FovAngle) || camera.ActiveFields.HasFlag(CameraFlags.FovType))
					{
						OverwrittenFieldOfView = new FieldOfView(camera);
					}
				}
			}

			cameraAggregationContext.UpdateCameraAsync().Wait();
		}
	}

	/// <summary>
	/// Two-point is checked before orthographic. With sync active but no overrides this returns
	/// Perspective, not null.
	/// </summary>
	public ProjectionModes? GetOverwrittenProjectionMode()
	{
		if (!SyncHostAppToEltador)
		{
			return null;
		}
		if (OverwrittenTwoPointPerspective == true)
		{
			return ProjectionModes.TwoPoint;
		}
		if (OverwrittenOrthographicWindow is not null)
		{
			return ProjectionModes.Orthographic;
		}
		return ProjectionModes.Perspective;
	}

	/// <summary>
	/// Outside any scope this acts like SetProperty and notifies. Inside a scope it only stores the
	/// value, leaving notification to ResetCameraScope.
	/// </summary>
	private void SetPropertyWithScope<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
	{
		if (_currentScopes == 0) //No scope available -> called by the user
		{
			SetProperty(ref field, value, propertyName);
		}
		else
		{
			field = value;
		}
	}
}
