/*
 * Keeps three mutually exclusive flags describing the current projection mode in step with the
 * ProjectionMode setting, and writes renderer camera changes back into that setting. The
 * constructor binds to the setting in the current settings data. It binds again each time the
 * provider reports new settings data, then refreshes the flags. Setting changes reach the flags
 * through OnProjectionChanged and SetToProjectionMode. Camera changes from the renderer update the
 * setting unless camera sync, the headset, a screenshot capture or a view export camera update is
 * active. The setting change then updates the flags.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Eltador.BasicTypes;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Setting;
using Eltador.Hmd;
using Eltador.RendererApi.EltadorAPI;
using Eltador.RendererApi.UtilityMethods;
using Eltador.ViewModels.Renderer;
using Eltador.ViewModels.ViewManagement;

namespace Eltador.RendererHost.RendererState;

public class EltadorCameraProjectionState : ObservableObject, IEltadorCameraProjectionState, INotifyPropertyChanged
{
	private readonly ISettingsDataProvider _settingsProvider;
	private readonly ICameraSyncState _cameraSyncState;
	private readonly IHmdState _hmdState;
	private readonly ScreenshotCaptureState _screenshotCaptureState;
	/// <summary>
	/// Value is first read in OnCameraParamsChanged, and only when the three checks before it are
	/// all false.
	/// </summary>
	private readonly Lazy<IViewExportManager> _viewExportManager;
	private ISetting<Eltador.EltadorSettings.Setting.ProjectionMode>? _projectionSetting;
	private bool _isInOrthographicMode;
	private bool _isInTwoPointMode;
	private bool _isInPerspectiveMode;

	public EltadorCameraProjectionState(ISettingsDataProvider settingsProvider, IRendererCameraObserver rendererCameraObserver, ICameraSyncState cameraSyncState, IHmdState hmdState, ScreenshotCaptureState screenshotCaptureState, Lazy<IViewExportManager> viewExportManager)
	{
		this._cameraSyncState = cameraSyncState;
		this._hmdState = hmdState;
		this._screenshotCaptureState = screenshotCaptureState;
		this._viewExportManager = viewExportManager;
		this._settingsProvider = settingsProvider;
		rendererCameraObserver.CameraParamsChanged += OnCameraParamsChanged;
		// New settings data means a new setting object, so the binding is renewed before the flags
		// are updated from it.
		this._settingsProvider.SettingsDataChanged += delegate
		{
			BindToProjectionSettings();
			UpdateProjectionState();
		};
		// Binding must come first, because UpdateProjectionState dereferences _projectionSetting.
		BindToProjectionSettings();
		UpdateProjectionState();
	}

	public bool IsInOrthographicMode
	{
		get
		{
			return _isInOrthographicMode;
		}

		private set
		{
			SetProperty(ref _isInOrthographicMode, value);
		}
	}

	public bool IsInTwoPointMode
	{
		get
		{
			return _isInTwoPointMode;
		}

		private set
		{
			SetProperty(ref _isInTwoPointMode, value);
		}
	}

	public bool IsInPerspectiveMode
	{
		get
		{
			return _isInPerspectiveMode;
		}

		private set
		{
			SetProperty(ref _isInPerspectiveMode, value);
		}
	}

	/// <summary>
	/// A mode reported by the camera is used first. Failing that, an active TwoPoint field picks
	/// TwoPoint or Perspective. Otherwise the setting stays unchanged.
	/// </summary>
	private void OnCameraParamsChanged(object? sender, CameraParamsChangedEventArgs e)
	{
		if (_cameraSyncState.SyncHostAppToEltador || _hmdState.IsEnabled || _screenshotCaptureState.IsRunning || _viewExportManager.Value.IsCameraUpdateInProgress)
		{
			return;
		}
		ProjectionModes projectionMode;
		if (e.CameraParams.TryGetProjectionMode(out projectionMode))
		{
			_projectionSetting!.Value.Value = projectionMode;
		}
		else if (e.CameraParams.ActiveFields.HasFlag(CameraFlags.TwoPoint))
		{
			_projectionSetting!.Value.Value = (e.CameraParams.TwoPoint ? ProjectionModes.TwoPoint : ProjectionModes.Perspective);
		}
	}

	[MemberNotNull("_projectionSetting")]
	private void BindToProjectionSettings()
	{
		// The old setting is unsubscribed so that replaced settings data no longer drives the
		// flags and the handler is never attached twice.
		if (_projectionSetting is not null)
		{
			_projectionSetting.PropertyChanged -= OnProjectionChanged;
		}
		ObservableSettingsData settingData = _settingsProvider.CurrentSettingsData;
		_projectionSetting = settingData.GetSetting<Eltador.EltadorSettings.Setting.ProjectionMode>();
		_projectionSetting.PropertyChanged += OnProjectionChanged;
	}

	private void UpdateProjectionState()
	{
		SetToProjectionMode(_projectionSetting!.Value.Value);
	}

	/// <summary>
	/// Exactly one flag is true for the three listed modes. Any other value leaves all three false,
	/// and GetProjectionMode then throws. Values set here last until the next setting change.
	/// </summary>
	public void SetToProjectionMode(ProjectionModes projectionMode)
	{
		IsInOrthographicMode = (projectionMode == ProjectionModes.Orthographic);
		IsInTwoPointMode = (projectionMode == ProjectionModes.TwoPoint);
		IsInPerspectiveMode = (projectionMode == ProjectionModes.Perspective);
	}

	/// <summary>
	/// Orthographic is checked first, then two-point, then perspective.
	/// </summary>
	public ProjectionModes GetProjectionMode()
	{
		EltadorCameraProjectionState eltadorCameraProjectionState = this;
		if (eltadorCameraProjectionState != null)
		{
			if (!eltadorCameraProjectionState.IsInOrthographicMode)
			{
				if (eltadorCameraProjectionState.IsInTwoPointMode)
				{
					return ProjectionModes.TwoPoint;
				}
				if (eltadorCameraProjectionState.IsInPerspectiveMode)
				{
					return ProjectionModes.Perspective;
				}
			}
			else
			{
				return ProjectionModes.Orthographic;
			}
		}
		throw new InvalidDataException("The camera projection state has to be either, perspective, two point or orthographic, but is none.");
	}

	private void OnProjectionChanged(object? sender, PropertyChangedEventArgs e)
	{
		UpdateProjectionState();
	}
}
