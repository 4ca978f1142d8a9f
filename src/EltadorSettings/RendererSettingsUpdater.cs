/*
 * Pushes application settings and live UI state (HMD, panorama capture, camera sync, viewport,
 * auralization, mini map) into the renderer instance as console variables and camera parameters.
 * The constructor registers per-setting handlers, keyed by setting type, in the inherited
 * SettingMappings table and subscribes to change events on each state source. When the instance
 * starts, every setting in the visual, general and collaboration groups is applied at once; after
 * that, changed settings are applied only while the instance is running. Several setters combine
 * more than one source, so each state event re-runs every setter that reads that state.
 */
using System;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Linq;
using Eltador.BasicTypes;
using Eltador.BasicTypes.Modern;
using Eltador.Cad.RenderingSync;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Converter;
using Eltador.FileSystem;
using Eltador.Hmd;
using Eltador.Integration;
using Eltador.RendererApi;
using Eltador.Settings;
using Eltador.ViewModels;
using Eltador.ViewModels.Auralization;
using Eltador.ViewModels.Renderer;
using Environment = System.Environment;
using Path = System.IO.Path;

namespace Eltador.RendererHost.EltadorSettings;

public class RendererSettingsUpdater : RendererSettingsUpdaterBase, IRendererSettingsUpdater
{
    /// <summary>
    /// Read once at construction. While an HMD is enabled, this is used as the field of view in
    /// place of both the stored setting and any sync override.
    /// </summary>
    private readonly float _defaultFieldOfView = new Setting.FieldOfView().DefaultValue;

    private readonly ObservableSettingsData _observableSettingsData;
    private readonly PanoramaCaptureState _panoramaCaptureState;
    private readonly IViewportContextProvider _viewportContextProvider;
    private readonly IHmdState _hmdState;
    private readonly IAuralizationLogic _auralizationLogic;
    private readonly ICameraSyncState _cameraSyncState;
    private readonly IEltadorCameraProjectionState _cameraProjectionState;
    private readonly RendererState.CameraParamsBuilder _cameraParamsBuilder;
    private readonly RendererState.FileToRendererCopier _fileToRendererCopier;
    private readonly IEltadorInstance _eltadorInstance;
    private readonly IApplicationState _applicationState;
    private readonly IFileSystemProvider _fileSystemProvider;
    private readonly RendererState.IRendererCameraSetter _rendererCameraSetter;
    private readonly RendererState.MiniMapState _miniMapState;
    private readonly IGpuProfileProvider _gpuProfileProvider;
    private readonly ICadRenderingSync _cadRenderingSync;
    private readonly ILogger _logger;

    /// <summary>
    /// Scales the stored depth-of-field strength by one hundredth, so a stored value of 40 is sent
    /// to the renderer as 0.4.
    /// </summary>
    private const float PercentageFactor = 0.01f;

    public RendererSettingsUpdater(SettingsDataProvider settingsProvider,
        PanoramaCaptureState panoramaCaptureState,
        IViewportContextProvider viewportContextProvider,
        IHmdState hmdState,
        IHorizonTexturesProvider horizonTexturesProvider,
        IAuralizationLogic auralizationLogic,
        ICameraSyncState cameraSyncState,
        IEltadorCameraProjectionState cameraProjectionState,
        RendererState.CameraParamsBuilder cameraParamsBuilder,
        RendererState.FileToRendererCopier fileToRendererCopier,
        IRendererSettings setter,
        IEltadorInstance eltadorInstance,
        IApplicationState applicationState,
        IFileSystemProvider fileSystemProvider,
        RendererState.IRendererCameraSetter rendererCameraSetter,
        RendererState.MiniMapState miniMapState,
        IGpuProfileProvider gpuProfileProvider,
        ICadRenderingSync cadRenderingSync,
        ILogger logger) : base(setter, rendererCameraSetter, fileSystemProvider, horizonTexturesProvider)
    {
        // The handlers are registered before any field is assigned. This is fine because each
        // lambda only reads fields when invoked, and none runs during construction.
        InitializeMappings();

        _observableSettingsData = settingsProvider.CurrentSettingsData;
        _panoramaCaptureState = panoramaCaptureState;
        _viewportContextProvider = viewportContextProvider;
        _hmdState = hmdState;
        _auralizationLogic = auralizationLogic;
        _cameraSyncState = cameraSyncState;
        _cameraProjectionState = cameraProjectionState;
        _cameraParamsBuilder = cameraParamsBuilder;
        _fileToRendererCopier = fileToRendererCopier;
        _eltadorInstance = eltadorInstance;
        _applicationState = applicationState;
        // Switching into or out of rendering mode re-sends the camera-related values (see
        // ApplicationState_GuiModeChanged).
        _applicationState.GuiModeChanged += ApplicationState_GuiModeChanged;
        _fileSystemProvider = fileSystemProvider;
        _rendererCameraSetter = rendererCameraSetter;
        _miniMapState = miniMapState;
        _gpuProfileProvider = gpuProfileProvider;
        _cadRenderingSync = cadRenderingSync;
        _logger = logger;

        // The first full application of settings happens here on start. Settings changed before
        // the instance runs are picked up by that pass.
        _eltadorInstance.AddStartedWeakEventHandler(EltadorInstance_OnEltadorStarted, this);
        settingsProvider.SettingsDataChanged += SettingsProvider_OnSettingsDataChanged;

        // We need all settings when starting/stopping panorama. Here a property change callback is used to set them after the eltador instance has started.
        _panoramaCaptureState.PropertyChanged += (sender, e) =>
        {
            // Before start these values are skipped; the start handler applies every setting
            // anyway.
            if (_eltadorInstance.IsRunning)
            {
                SetBloomIntensity();
                SetDofStrength();
            }
        };

        _viewportContextProvider.PropertyChanged += (_, e) =>
        {
            // The capture resolution depends on the viewport only when the viewport-aspect setting
            // is on. Other property changes, and aspect changes while the setting is off, are
            // ignored.
            if (e.PropertyName == nameof(_viewportContextProvider.AspectRatio) &&
                _eltadorInstance.IsRunning &&
                _observableSettingsData.GetValue<Setting.ScreenshotViewportAspectRatio, bool>())
            {
                SetCaptureResolution();
            }
        };

        // Any auralization property change re-sends the enabled flag. Unlike the handlers above,
        // this one has no IsRunning check.
        _auralizationLogic.PropertyChanged += (_, _) => SetAuralization();

        _cameraSyncState.PropertyChanged += (_, args) =>
        {
            switch (args.PropertyName)
            {
                case nameof(_cameraSyncState.OverwrittenFieldOfView):
                    SetFieldOfView();
                    break;
                case nameof(_cameraSyncState.SyncHostAppToEltador):
                    UpdateViewSyncState();
                    break;
            }
            
            // Runs after every camera sync change, because an overwritten projection mode from
            // sync takes precedence over the stored setting.
            SetProjectionMode();
        };

        _hmdState.PropertyChanged += (_, _) =>
        {
            SetHmdState();

            if (!_hmdState.IsEnabled)
            {
                // Leaving HMD mode restores the stored DOF strength. GetActiveDofStrenght returns
                // the default strength while the HMD is on.
                SetDofStrength();
            }

            // Artistic mode, field of view and projection all read the HMD flag, so each is
            // recomputed on any HMD change.
            SetArtisticMode();
            SetFieldOfView();
            SetProjectionMode();
        };

        // The change event needs to be registered everywhere else first
        // to override the visibility settings for the original window in mini mode.
        _miniMapState.PropertyChanged += (_, _) => SetMiniMapState();
    }

    /// <summary>
    /// Applies only the given setting types, each with its current value. The settings-changed
    /// handler uses this to apply just the changed set.
    /// </summary>
    public void ApplySettings(ISet<Type> settingGroup) => ApplySettings(_eltadorInstance, _observableSettingsData.GetAllSettings(settingGroup), _observableSettingsData.GetSettingByType);

    private void InitializeMappings()
    {
        // Each handler ignores its arguments and rereads the current values itself. This lets one
        // handler serve several related settings.
        SettingMappings[typeof(Setting.ArtisticMode)] = (_, __) => SetArtisticMode();
        SettingMappings[typeof(Setting.FieldOfView)] = (_, __) => SetFieldOfView();
        SettingMappings[typeof(Setting.ProjectionMode)] = (_, __) => SetProjectionMode();
        SettingMappings[typeof(Setting.DisplayRevitFilters)] = (_, __) => SetGraphicsOverride();

        SettingMappings[typeof(Setting.BloomIntensity)] = (_, __) => SetBloomIntensity();

        SettingMappings[typeof(Setting.CustomUiOverlayFile)] = (_, __) => SetUiOverlay();
        // Sends the stored anchor value unchanged to the named renderer variable.
        SettingMappings[typeof(Setting.CustomUiOverlayAnchor)] = (_, __) => SetRendererSetting<Setting.CustomUiOverlayAnchor>(nameof(EltadorAPI.SetRendererValue.g_customOverlayAnchor));

        // The folder and the extension both feed the same capture path pattern, so either change
        // rebuilds the whole path.
        SettingMappings[typeof(Setting.ScreenshotAutoFolder)] = (_, __) => SetVrCapturePath();
        SettingMappings[typeof(Setting.ScreenshotDefaultExtension)] = (_, __) => SetVrCapturePath();
        // All four resolution-related settings share one recomputation, because the final
        // resolution depends on all of them.
        SettingMappings[typeof(Setting.ScreenshotResolution)] = (_, __) => SetCaptureResolution();
        SettingMappings[typeof(Setting.ScreenshotResolutionX)] = (_, __) => SetCaptureResolution();
        SettingMappings[typeof(Setting.ScreenshotResolutionY)] = (_, __) => SetCaptureResolution();
        SettingMappings[typeof(Setting.ScreenshotViewportAspectRatio)] = (_, __) => SetCaptureResolution();

        SettingMappings[typeof(Setting.StereoMode)] = (_, __) => SetStereoMode();
        SettingMappings[typeof(Setting.DofStrength)] = (_, __) => SetDofStrength();
        // The DLSS setting is sent only when the primary GPU reports DLSS support; otherwise the
        // change is dropped.
        SettingMappings[typeof(Setting.UseDlss)] = (_, __) => SetDlssRendererSetting<Setting.UseDlss>(nameof(EltadorAPI.SetRendererValue.r_dlss));
    }

    /// <summary>
    /// A skybox is used only when the horizon source equals the "[Skybox]" marker and the skybox
    /// file exists. The file is copied to a renderer location, and only its file name is sent. If
    /// the copy fails, the file-name variable is empty while r_skyBoxFromFile is still true. The
    /// return value reports whether the skybox was applied.
    /// </summary>
    protected override bool TrySetSkybox(IEltadorInstance eltador, Func<Type, ISingleValueObject> getSetting)
    {
        bool useSkybox = _observableSettingsData.GetValue<Setting.HorizonSource, string>() == "[Skybox]";
        string skyboxFile = _observableSettingsData.GetValue<Setting.SkyboxFile, string>();

        bool isSkyboxApplied = useSkybox && _fileSystemProvider.Exists(skyboxFile);
        string skyboxFileName = string.Empty;
        if (isSkyboxApplied && _fileToRendererCopier.TryCopyFile(skyboxFile, SettingsFileType.Skybox, out var skyboxRendererPath))
        {
            skyboxFileName = Path.GetFileName(skyboxRendererPath);
        }

        Setter.Set(_eltadorInstance, nameof(EltadorAPI.SetRendererValue.r_skyboxFile), skyboxFileName);
        Setter.Set(_eltadorInstance, nameof(EltadorAPI.SetRendererValue.r_skyBoxFromFile), isSkyboxApplied);

        return isSkyboxApplied;
    }

    /// <summary>
    /// Logs the failure together with the setting's type name.
    /// </summary>
    protected override void OnApplySettingFailed(Type settingType, Exception ex) =>
        _logger.LogException(ex, $"Unable to apply setting of type \"{settingType.Name}\".");

    private void ApplicationState_GuiModeChanged(object? sender, GuiModeChangedEventArgs args)
    {
        // Leaving rendering mode re-sends projection, DOF focus, autofocus and field of view.
        // Entering rendering mode re-sends only the projection mode.
        if (args.OldMode == GuiMode.Rendering)
        {
            SetProjectionMode();
            SetDofFocal();
            SetAutoFocus();
            SetFieldOfView();
        }
        else if (args.NewMode == GuiMode.Rendering)
        {
            SetProjectionMode();
        }
    }

    private void EltadorInstance_OnEltadorStarted(object? _, EventArgs __)
    {
        // The three groups must not share a setting type, because ToDictionary throws on duplicate
        // keys.
        var allSettingTypes = new ISet<Type>[] { SettingsGroups.Visual, SettingsGroups.General, SettingsGroups.Collaboration };
        var allSettings = allSettingTypes.SelectMany(s => s).ToDictionary(t => t, _observableSettingsData.GetSettingByType);
        ApplySettings(_eltadorInstance, allSettings, _observableSettingsData.GetSettingByType);

        // Override auralization setting, if supported because its activated only in VR. Value is restored in AuralizationDependentHmdControl
        if (_auralizationLogic.IsAuralizationSupported)
        {
            // Copies the stored auralization choice into the logic object. Its property-changed
            // event then triggers SetAuralization.
            _auralizationLogic.IsAuralizationEnabled = _observableSettingsData.GetValue<Setting.Auralization, bool>();
        }

        UpdateViewSyncState();
        SetHmdState(); // HMD needs to be set first
        SetAuralization();
        SetMiniMapState();
    }

    private void SettingsProvider_OnSettingsDataChanged(object? _, SettingsChangedEventArgs e)
    {
        if (_eltadorInstance.IsRunning)
        {
            // The changed settings are copied into a frozen set before they are applied.
            ApplySettings(e.ChangedSettings.ToFrozenSet());
        }
    }

    private void SetAuralization() => Setter.Set(_eltadorInstance, nameof(EltadorAPI.SetSoundValue.s_auralization), _auralizationLogic.IsAuralizationEnabled);

    private void SetCaptureResolution()
    {
        // The aspect ratio is passed only when the viewport-aspect option is on; otherwise null is
        // passed.
        double? viewportAspectRatio = _observableSettingsData.GetValue<Setting.ScreenshotViewportAspectRatio, bool>()
            ? _viewportContextProvider.AspectRatio
            : null;

        var captureResolutionSetting = _observableSettingsData.GetValue<Setting.ScreenshotResolution, ScreenshotResolution>();
        var captureResolutionX = _observableSettingsData.GetValue<Setting.ScreenshotResolutionX, uint>();
        var captureResolutionY = _observableSettingsData.GetValue<Setting.ScreenshotResolutionY, uint>();

        var finalResolution = SettingsResolutionConverter.ConvertResolution(captureResolutionSetting, captureResolutionX, captureResolutionY, viewportAspectRatio);

        // Set to true only for the AsPresented choice, independently of the computed resolution.
        Setter.Set(_eltadorInstance, nameof(EltadorAPI.SetRendererValue.r_captureOriginalRes), captureResolutionSetting == ScreenshotResolution.AsPresented);

        // When the converter returns null, r_captureResolution keeps its previous value. Otherwise
        // it is sent as two space-separated numbers, for example "1920 1080".
        if (finalResolution is not null)
        {
            Setter.Set(_eltadorInstance, nameof(EltadorAPI.SetRendererValue.r_captureResolution), $"{finalResolution.Item1} {finalResolution.Item2}");
        }
    }

    private void SetVrCapturePath()
    {
        // An empty folder falls back to the user's Pictures folder, and an empty extension falls
        // back to PNG.
        string RetrieveVrCapturePath()
        {
            string? path = _observableSettingsData.GetValue<Setting.ScreenshotAutoFolder, string>();
            if (string.IsNullOrEmpty(path))
            {
                path = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            }

            string? extension = _observableSettingsData.GetValue<Setting.ScreenshotDefaultExtension, string>();
            if (string.IsNullOrEmpty(extension))
            {
                extension = FileFormat.Png.Extension;
            }

            // The file name pattern keeps a wildcard for the renderer, for example
            // Pictures\EltadorVR_*.png when no folder or extension is set.
            return Path.Combine(path, "EltadorVR_*." + extension);
        }

        string vrCapturePath = RetrieveVrCapturePath();
        Setter.Set(_eltadorInstance, nameof(EltadorAPI.SetRendererValue.vr_capturePath), vrCapturePath);

        // The alpha mask is applied only when export with alpha is on and the built path does not
        // end with the JPG extension. For example, "EltadorVR_*.png" keeps the mask and
        // "EltadorVR_*.jpg" drops it.
        bool applyAlphaMaskVr = _observableSettingsData.GetValue<Setting.ApplyAlphaChannelDuringImageExport, bool>() && !vrCapturePath.EndsWith(FileFormat.Jpg.Extension);
        Setter.Set(_eltadorInstance, nameof(EltadorAPI.SetRendererValue.r_screenshotApplyAlphaMask), applyAlphaMaskVr);
    }

    private void SetUiOverlay()
    {
        string uiOverlayFile = _observableSettingsData.GetValue<Setting.CustomUiOverlayFile, string>();
        // Follows the same pattern as the skybox: the file must exist, it is copied for the
        // renderer, and only the copied file's name is sent with the enable flag.
        bool isUiOverlayApplied = _fileSystemProvider.Exists(uiOverlayFile);

        string uiOverlayFileName = string.Empty;
        if (isUiOverlayApplied && _fileToRendererCopier.TryCopyFile(uiOverlayFile, SettingsFileType.Overlay, out var uiOverlayRendererPath))
        {
            uiOverlayFileName = Path.GetFileName(uiOverlayRendererPath);
        }

        Setter.Set(_eltadorInstance, nameof(EltadorAPI.SetRendererValue.g_customOverlayTexture), uiOverlayFileName);
        Setter.Set(_eltadorInstance, nameof(EltadorAPI.SetRendererValue.g_customOverlay), isUiOverlayApplied);
    }

    private void SetBloomIntensity()
    {
        // Bloom is forced to 0 while a panorama capture is running. Otherwise the setting's
        // converted renderer value is sent.
        float bloomIntensity = _panoramaCaptureState.IsRunning ? 0 : _observableSettingsData.GetSetting<Setting.BloomIntensity>().Value.RendererValue;
        Setter.Set(_eltadorInstance, nameof(EltadorAPI.SetRendererValue.r_bloomIntensity), bloomIntensity);
    }

    private void SetHmdState() => Setter.Set(_eltadorInstance, nameof(EltadorAPI.SetRendererValue.vr_hmd), _hmdState.IsEnabled);

    private void SetStereoMode()
    {
        // The stereo mode is sent first. Artistic mode is then recomputed, because it is only
        // allowed in monoscopic output.
        SetRendererSetting<Setting.StereoMode>();
        SetArtisticMode();
    }

    private void SetArtisticMode()
    {
        var renderValue = _observableSettingsData.GetValue<Setting.StereoMode, StereoMode>();
        var distortionSetting = _observableSettingsData.GetSetting<Setting.ArtisticMode>();

        // The stored art mode is used only when the HMD is off and the mode is Monoscopic; for
        // example, Stereoscopic or an active HMD yields ArtMode.None. The renderer variable name
        // comes from the setting itself.
        var artMode = !_hmdState.IsEnabled && renderValue == StereoMode.Monoscopic ? distortionSetting.Value.Value : ArtMode.None;
        Setter.Set(_eltadorInstance, distortionSetting.Value.RendererVariable, artMode);
    }

    private void SetProjectionMode()
    {
        // A projection mode overwritten by camera sync wins over the stored ProjectionMode
        // setting.
        var projectionMode = _cameraSyncState.GetOverwrittenProjectionMode() ?? _observableSettingsData.GetValue<Setting.ProjectionMode, ProjectionModes>();
        var settingsData = _observableSettingsData.GetSettingsProjection(null).SettingsData;
        var setCameraParams = _cameraParamsBuilder.BuildCameraParamsForProjectionMode(projectionMode, settingsData, default);
        // Do not keep position and rotation, because it causes a wrong placement if last projection mode was VR.
        _rendererCameraSetter.Set(setCameraParams, CameraTransitionFlags.None);
        // The projection state is updated only after the camera parameters have been sent.
        _cameraProjectionState.SetToProjectionMode(projectionMode);
    }

    private void SetGraphicsOverride()
    {
        bool displayFilterOverride = _observableSettingsData.GetValue<Setting.DisplayRevitFilters, bool>();
        // The returned task is not awaited, so this method returns before the override state has
        // been applied.
        _cadRenderingSync.SetGraphicsOverrideStateAsync(displayFilterOverride);
    }

    /// <summary>
    /// This overload sends the setting's raw value to a caller-named variable. The overload below
    /// takes both the variable name and the value from the setting.
    /// </summary>
    private void SetRendererSetting<TSetting>(string cVar) where TSetting : ISingleValueObject, new()
    {
        var setting = _observableSettingsData.GetSetting<TSetting>();
        Setter.Set(_eltadorInstance, cVar, setting.Value);
    }

    private void SetRendererSetting<TSetting>() where TSetting : IRendererConsoleSetting, new()
    {
        var setting = _observableSettingsData.GetSetting<TSetting>().Value;
        Setter.Set(_eltadorInstance, setting.RendererVariable, setting.RendererValue);
    }

    private void SetDlssRendererSetting<TSetting>(string cVar) where TSetting : ISingleValueObject, new()
    {
        // Blocks on the asynchronous GPU query until the support result is available.
        if (_gpuProfileProvider.GetPrimaryGpuDlssSupportAsync().GetAwaiter().GetResult())
        {
            SetRendererSetting<TSetting>(cVar);
        }
    }

    private void SetDofFocal()
    {
        var focal = _observableSettingsData.GetValue<Setting.DofFocalPoint, float>();

        // Only the DOF distance is filled in; all other camera fields stay at their defaults.
        var setCameraParams = new EltadorAPI.CameraParams
        {
            DofDistance = focal
        };
        _rendererCameraSetter.Set(setCameraParams, CameraTransitionFlags.None);
    }

    private void SetDofStrength()
    {
        var strength = GetActiveDofStrenght();

        var setCameraParams = new EltadorAPI.CameraParams
        {
            DofAmount = strength
        };
        _rendererCameraSetter.Set(setCameraParams, CameraTransitionFlags.None);
    }

    private float GetActiveDofStrenght()
    {
        var strengthSetting = _observableSettingsData.GetSetting<Setting.DofStrength>().Value;
        // During panorama capture or HMD use, the setting's default is returned unscaled.
        // Otherwise the stored value is scaled, so 40 becomes 0.4.
        return _panoramaCaptureState.IsRunning || _hmdState.IsEnabled
            ? strengthSetting.DefaultValue
            : strengthSetting.Value * PercentageFactor;
    }

    private void SetAutoFocus()
    {
        var autoFocus = _observableSettingsData.GetValue<Setting.DofAutoFocus, bool>();

        var setCameraParams = new EltadorAPI.CameraParams
        {
            DofAutoFocus = autoFocus
        };
        _rendererCameraSetter.Set(setCameraParams, CameraTransitionFlags.None);
    }

    private void SetFieldOfView()
    {
        FieldOfView fieldOfView = GetActiveFieldOfView();

        EltadorAPI.CameraParams setCameraParams = default;
        // The angle is narrowed from Radians to float, and its FOV type is sent alongside it.
        setCameraParams.SetFov((float)fieldOfView.Radians);
        setCameraParams.SetFovType(fieldOfView.Type);

        _rendererCameraSetter.Set(setCameraParams, CameraTransitionFlags.None);
    }

    private FieldOfView GetActiveFieldOfView()
    {
        // The HMD case comes first, so neither a sync override nor the stored value applies while
        // an HMD is enabled.
        if (_hmdState.IsEnabled)
        {
            return new FieldOfView(_defaultFieldOfView, EltadorAPI.FovType.Radians);
        }

        // Without an override, the stored setting is wrapped as a radians FOV.
        return _cameraSyncState.OverwrittenFieldOfView ?? new FieldOfView(_observableSettingsData.GetValue<Setting.FieldOfView, float>(), EltadorAPI.FovType.Radians);
    }

    private void UpdateViewSyncState()
    {
        // The scope is disposed at the end of the method. If the settings API is unavailable, no
        // command is sent.
        using var scope = _eltadorInstance.BeginApiScope();
        if (scope.TryGetSettingsApi(out var apiSettings))
        {
            // Sends "sp_viewSync 1" when host-to-renderer sync is on and "sp_viewSync 0" when it
            // is off.
            apiSettings.ExecuteConsoleCommand($"sp_viewSync {(_cameraSyncState.SyncHostAppToEltador ? 1 : 0)}", false);
        }
    }

    private void SetMiniMapState()
    {
        // Sends the current mini map flag. The constructor subscribes to the mini map's change
        // event last.
        Setter.Set(_eltadorInstance, nameof(EltadorAPI.SetRendererValue.r_miniMap), _miniMapState.IsMiniMapActive);
    }
}
