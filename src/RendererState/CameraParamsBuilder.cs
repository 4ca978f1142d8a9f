/*
 * Fills in the projection, depth-of-field and field-of-view values of a CameraParams from settings
 * data. Camera sync from the host app, an active headset, a running panorama capture and an
 * entered video keyframe each take precedence where they apply. ApplySettingsToCamera reads the
 * projection mode from the settings, falling back to perspective, and hands over to
 * BuildCameraParamsForProjectionMode. That method sets the projection type and two-point flag
 * first. It then fills DoF and FoV, using fixed defaults for orthographic cameras and, for
 * perspective ones, local helpers that try each override in a fixed order before falling back to
 * defaults.
 */
using Eltador.BasicTypes;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Setting;
using Eltador.Hmd;
using Eltador.RendererApi;
using Eltador.RendererApi.EltadorAPI;
using Eltador.VideoRecording;
using Eltador.Logging;
using Eltador.ViewModels.Renderer;
using System.Diagnostics.CodeAnalysis;
using FieldOfView = Eltador.ViewModels.Renderer.FieldOfView;

namespace Eltador.RendererHost.RendererState;

public class CameraParamsBuilder
{
	private readonly PanoramaCaptureState _panoramaCaptureState;
	private readonly IHmdState _hmdState;
	private readonly ICameraSyncState _cameraSyncState;
	private readonly IVideoEditor _videoEditor;
	/// <summary>
	/// Turns a percentage setting into a factor, e.g. a strength setting of 50 becomes 0.5.
	/// </summary>
	private const float PercentageFactor = 0.01f;
	/// <summary>
	/// Each default is read once at construction from a new setting instance. It is used whenever a
	/// setting is missing or the user's value must not apply.
	/// </summary>
	private readonly float _defaultFieldOfView = new Eltador.EltadorSettings.Setting.FieldOfView().DefaultValue;
	private readonly float _defaultDofStrength = new Eltador.EltadorSettings.Setting.DofStrength().DefaultValue;
	private readonly float _defaultDofFocalPoint = new Eltador.EltadorSettings.Setting.DofFocalPoint().DefaultValue;
	private readonly bool _defaultDofAutoFocus = new Eltador.EltadorSettings.Setting.DofAutoFocus().DefaultValue;

	public CameraParamsBuilder(PanoramaCaptureState panoramaCaptureState, IHmdState hmdState, ICameraSyncState cameraSyncState, IVideoEditor videoEditor)
	{
		this._panoramaCaptureState = panoramaCaptureState;
		this._hmdState = hmdState;
		this._cameraSyncState = cameraSyncState;
		this._videoEditor = videoEditor;
	}

	public CameraParams ApplySettingsToCamera(CameraParams cameraParams, SettingsData settingsData)
	{
		ProjectionModes projectionMode = ProjectionModes.Perspective;
		if (settingsData.TryGetValue<Eltador.EltadorSettings.Setting.ProjectionMode>(out var projectionModeSetting))
		{
			projectionMode = projectionModeSetting.Value;
		}
		return BuildCameraParamsForProjectionMode(projectionMode, settingsData, cameraParams);
	}

	public CameraParams BuildCameraParamsForProjectionMode(ProjectionModes projectionMode, SettingsData settingsData, CameraParams camera = default(CameraParams))
	{
		VideoPathKeyframe keyframe;

		// A projection mode not listed here leaves the projection type and two-point flag as they
		// were on the incoming camera.
		switch (projectionMode)
		{
			case ProjectionModes.Perspective:
				camera.ProjectionType = ProjectionType.Perspective;
				camera.TwoPoint = false;
				break;
			case ProjectionModes.TwoPoint:
				camera.ProjectionType = ProjectionType.Perspective;
				camera.TwoPoint = true;
				break;
			case ProjectionModes.Orthographic:
				camera.ProjectionType = ProjectionType.Orthographic;
				camera.TwoPoint = false;
				break;
		}

		// The bool result is not checked. The helpers below read keyframe through ?., so when no
		// keyframe is entered they fall through to the other sources.
		_videoEditor.TryGetEnteredKeyframe(out keyframe);
		if (camera.ProjectionType == ProjectionType.Orthographic) //Orthographic
		{
			// Orthographic cameras ignore the DoF and FoV settings and keyframe values and take
			// the setting defaults. Only the orthographic window can come from camera sync;
			// without a synced window the incoming camera's window is kept.
			camera.DofAmount = _defaultDofStrength;
			camera.DofDistance = _defaultDofFocalPoint;
			camera.DofAutoFocus = _defaultDofAutoFocus;
			var fov = new FieldOfView(_defaultFieldOfView);
			camera.SetFov((float)fov.Radians);
			camera.SetFovType(fov.Type);
			if (_cameraSyncState.OverwrittenOrthographicWindow is not null)
			{
				camera.OrthoWindow = _cameraSyncState.OverwrittenOrthographicWindow.Value;
			}
		}
		else //Perspective or two point perspective
		{
			camera.DofAmount = GetDofAmount(settingsData);
			camera.DofDistance = GetDofDistance();
			camera.DofAutoFocus = GetDofAutofocus();
			var fov = GetFieldOfView();
			camera.SetFov((float)fov.Radians);
			camera.SetFovType(fov.Type);
		}
		return camera;

		// The strength setting is scaled only when neither a panorama capture nor the headset is
		// active, e.g. 40 becomes 0.4. In those cases, or when the setting is absent, the default
		// strength is returned unscaled.
		float GetDofAmount(SettingsData gSettingsData)
		{
			if (gSettingsData.TryGetValue(out DofStrength strengthSetting))
			{
				float strengthFloat = strengthSetting.Value;
				if (!_panoramaCaptureState.IsRunning && !_hmdState.IsEnabled)
				{
					return strengthFloat * PercentageFactor; //ExportManager applies its own scaling.
				}
				return _defaultDofStrength;
			}
			else
			{
				return _defaultDofStrength;
			}
		}

		// A focal distance stored on the entered keyframe wins over the focal point setting, which
		// wins over the default.
		float GetDofDistance()
		{
			if (keyframe?.FocalDistance is not null)
			{
				return keyframe.FocalDistance.Value;
			}
			else if (settingsData.TryGetValue(out DofFocalPoint fpSetting))
			{
				return fpSetting.Value;
			}
			else
			{
				return _defaultDofFocalPoint;
			}
		}

		bool GetDofAutofocus()
		{
			if (settingsData.TryGetValue(out DofAutoFocus afSetting))
			{
				return afSetting.Value;
			}
			else
			{
				return _defaultDofAutoFocus;
			}
		}

		// Order of precedence: an active headset forces the default, then the synced FoV, then the
		// keyframe FoV, then the FoV setting, then the default. The keyframe value is held in
		// radians and is converted to degrees before construction, while setting values are passed
		// in as they are.
		FieldOfView GetFieldOfView()
		{
			if (_hmdState.IsEnabled)
			{
				return new FieldOfView(_defaultFieldOfView);
			}
			if (_cameraSyncState.OverwrittenFieldOfView is not null)
			{
				return _cameraSyncState.OverwrittenFieldOfView.Value;
			}
			if (keyframe?.FieldOfView is not null)
			{
				return new FieldOfView(Calculator.RadianToDegree(keyframe.FieldOfView.Value));
			}
			if (settingsData.TryGetValue(out Eltador.EltadorSettings.Setting.FieldOfView fovSetting))
			{
				return new FieldOfView(fovSetting.Value);
			}
			else
			{
				return new FieldOfView(_defaultFieldOfView);
			}
		}
	}
}
