/*
 * Works out whether one command may run and, if not, why, from optional conditions set through
 * chained configuration calls after construction. The constructor subscribes to renderer start and
 * stop, GUI mode changes, renderer update starts, feature changes and property changes of the
 * licence, capture, document, HMD, site context, artistic mode and uploads migration state. Most
 * of these raise PropertyChanged for IsEnabled, and every PropertyChanged is passed on as
 * CommandStateChanged. IsEnabled and ToolTip are not cached; they are worked out again on each
 * read. GetIsEnabled, GetToolTip and VerifyCanExecute test the same conditions, so a condition
 * added to one must be added to the other two.
 */
using System;
using System.Linq;
using Eltador.BasicTypes;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Setting;
using Eltador.FeatureFlags;
using Eltador.Hmd;
using Eltador.License;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.SceneModel;
using Eltador.SiteContext;
using Eltador.ViewModels;
using Eltador.ViewModels.Renderer;
using Eltador.ViewModels.UploadsMigration;

namespace Eltador.RendererHost.Commands;

using Eltador.Localization;

/// <summary>
/// Provides facilities for computing and observing the availability of a command, based on various states.
/// </summary>
internal sealed class CommandState : ObservableObject, ICommandState
{
    /// <summary>
    /// The command this state belongs to; its Title and type name go into messages, and
    /// GetFeatureName switches on its type.
    /// </summary>
    private readonly IEltadorUiCommand _owner;
    private readonly IFeatureFlagProvider _featureFlagProvider;
    private readonly IEltadorInstance _instance;
    private readonly ILicenseLogic _licenseLogic;
    private readonly IApiCaptureState _apiCaptureState;
    private readonly IRendererActiveDocumentObserver _rendererActiveDocumentObserver;
    private readonly IApplicationState _applicationState;
    private readonly IHmdState _hmdState;
    private readonly SiteContextState _siteContextState;
    private readonly ISetting<ArtisticMode> _artisticModeSetting;
    private readonly UploadsMigrationState _uploadsMigrationState;

    /// <summary>
    /// Null means no feature is required; RequiresFeature may set it only once.
    /// </summary>
    private IFeature? _requiredFeature;
    /// <summary>
    /// Every flag below is false until configured, so its condition is off and does not affect
    /// availability.
    /// </summary>
    private bool _requiresRenderer;
    /// <summary>
    /// Null means no licence check; when set, Check returning false disables the command, and
    /// FeatureName, or the owner's Title if it is null, names the licence in the exception.
    /// </summary>
    private (Func<ILicenseLogic, bool> Check, string? FeatureName)? _licensedFeature;
    private bool _requiresApiCaptureState;
    private bool _requiresDocument;
    private bool _requiresAccessibleDocument;
    /// <summary>
    /// Null means no GUI mode locks the command; otherwise the command is unavailable while the
    /// current mode is in the array.
    /// </summary>
    private GuiMode[]? _lockedGuiModes;
    private bool _isLockedInVR;
    private bool _isLockedWhileEditingSiteContext;
    private bool _isLockedInArtisticMode;
    private bool _isLockedDuringWorldUpdate;
    private bool _isLockedDuringUploadsMigration;
    private bool _isLockedWhenChaosGenAiDisabled;

    /// <summary>
    /// Gets a value whether the command is available.
    /// </summary>
    public bool IsEnabled => GetIsEnabled();

    /// <summary>
    /// Gets the tool tip string describing the reason for unavailability, if it is unavailable.
    /// </summary>
    public string? ToolTip => GetToolTip();

    /// <inheritdoc/>
    public event EventHandler? CommandStateChanged;

    /// <summary>
    /// Initializes a new instance of the <see cref="CommandState"/> class.
    /// </summary>
    public CommandState(
        IEltadorUiCommand owner,
        IFeatureFlagProvider featureFlagProvider,
        IEltadorInstance instance,
        ILicenseLogic licenseLogic,
        IApiCaptureState apiCaptureState,
        IRendererActiveDocumentObserver rendererActiveDocumentObserver,
        IApplicationState applicationState,
        IHmdState hmdState,
        SiteContextState siteContextState,
        ISettingsDataProvider settingsDataProvider,
        UploadsMigrationState uploadsMigrationState)
    {
        _owner = owner;
        _featureFlagProvider = featureFlagProvider;
        _instance = instance;
        _licenseLogic = licenseLogic;
        _apiCaptureState = apiCaptureState;
        _rendererActiveDocumentObserver = rendererActiveDocumentObserver;
        _applicationState = applicationState;
        _hmdState = hmdState;
        _siteContextState = siteContextState;
        // The artistic mode setting is fetched once here, and its property changes are watched
        // below.
        _artisticModeSetting = settingsDataProvider.CurrentSettingsData.GetSetting<ArtisticMode>();
        _uploadsMigrationState = uploadsMigrationState;

        // Both start and stop refresh availability, because RequiresRenderer depends on
        // _instance.IsRunning.
        _instance.AddStartedWeakEventHandler(OnSetAvailability, this);
        _instance.AddStoppedWeakEventHandler(OnSetAvailability, this);

        // The third argument receives the built handler and detaches it from GuiModeChanged, which
        // IsInLockedGuiMode depends on.
        _applicationState.GuiModeChanged +=
            WeakEventHandler.Build<GuiModeChangedEventArgs>(
                OnSetAvailability,
                this,
                h => _applicationState.GuiModeChanged -= h);

        // RendererUpdateStarting is a static event on Scene, so updates of other instances also
        // arrive here and are filtered in OnRendererUpdateStarted.
        Scene.RendererUpdateStarting +=
            WeakEventHandler.Build<RendererUpdateEventArgs>(
                OnRendererUpdateStarted,
                this,
                h => Scene.RendererUpdateStarting -= h);

        PropertyChangedWeakEventManager.AddHandler(_licenseLogic, OnSetAvailability, this);
        PropertyChangedWeakEventManager.AddHandler(_apiCaptureState, OnSetAvailability, this);
        PropertyChangedWeakEventManager.AddHandler(_rendererActiveDocumentObserver, OnSetAvailability, this);
        PropertyChangedWeakEventManager.AddHandler(_hmdState, OnSetAvailability, this);
        PropertyChangedWeakEventManager.AddHandler(_siteContextState, OnSetAvailability, this);
        PropertyChangedWeakEventManager.AddHandler(_artisticModeSetting, OnSetAvailability, this);
        // Only IsMigrating changes trigger a refresh here, while the handlers above react to any
        // property change.
        PropertyChangedWeakEventManager.AddHandler(_uploadsMigrationState, OnSetAvailability, this, nameof(UploadsMigrationState.IsMigrating));

        // Every PropertyChanged this object raises, including those from the configuration calls,
        // is turned into CommandStateChanged with empty arguments, so listeners then read
        // IsEnabled and ToolTip again.
        PropertyChanged += (_, _) => CommandStateChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Raises the IsEnabled change once when the update starts, while Scene.IsUpdating holds, and
    /// again when UpdateTask finishes. The continuation runs however the task ends, because no
    /// continuation options are given. Updates of other instances are ignored, and nothing is
    /// raised unless the command is locked during world updates.
    /// </summary>
    private void OnRendererUpdateStarted(object? sender, RendererUpdateEventArgs e)
    {
        if (_isLockedDuringWorldUpdate && e.EltadorInstance == _instance)
        {
            RaisePropertyChanged(nameof(IsEnabled));
            e.UpdateTask.ContinueWith(_ => RaisePropertyChanged(nameof(IsEnabled)));
        }
    }

    #region ICommandState Members

    /// <summary>
    /// Throws on a second call. A runtime feature can change while the program runs, so its
    /// FeatureChanged event is watched; other features are only read when availability is worked
    /// out.
    /// </summary>
    public ICommandState RequiresFeature(Func<IFeatureFlagProvider, IFeature> featureSelector)
    {
        if (_requiredFeature is not null)
        {
            throw new InvalidOperationException("Required Feature already set.");
        }

        // Configure also raises the IsEnabled change.
        _ = Configure(ref _requiredFeature, featureSelector(_featureFlagProvider));

        if (_requiredFeature is IRuntimeFeature runtimeFeature)
        {
            runtimeFeature.FeatureChanged +=
                WeakEventHandler.Build<FeatureChangedEventArgs>(
                    OnSetAvailability,
                    this,
                    h => runtimeFeature.FeatureChanged -= h);
        }

        return this;
    }

    /// <summary>
    /// Each setter below stores its value, raises the IsEnabled change and returns this for
    /// chaining; unlike RequiresFeature, each may be called again to overwrite.
    /// </summary>
    public ICommandState RequiresRenderer(bool requiresRenderer) => Configure(ref _requiresRenderer, requiresRenderer);

    /// <summary>
    /// The check and name are stored as one tuple, so a later call replaces both.
    /// </summary>
    public ICommandState RequiresLicense(Func<ILicenseLogic, bool> check, string? featureName) =>
        Configure(ref _licensedFeature, (check, featureName));

    public ICommandState RequiresApiCaptureState(bool requiresApiCaptureState) =>
        Configure(ref _requiresApiCaptureState, requiresApiCaptureState);

    /// <summary>
    /// The two flags are stored separately, so the accessible-document check applies even when
    /// requiresDocument is false.
    /// </summary>
    public ICommandState RequiresRendererDocument(bool requiresDocument, bool accessible) => Configure(
        ref _requiresDocument,
        requiresDocument).Configure(ref _requiresAccessibleDocument, accessible);

    /// <summary>
    /// Calling with no modes stores an empty array, which locks no mode.
    /// </summary>
    public ICommandState IsLockedInGuiModes(params GuiMode[] guiModes) =>
        Configure(ref _lockedGuiModes, guiModes);

    public ICommandState IsLockedInVR(bool isLockedInVR) =>
        Configure(ref _isLockedInVR, isLockedInVR);

    public ICommandState IsLockedWhileEditingSiteContext(bool isLockedWhileEditingSiteContext) =>
        Configure(ref _isLockedWhileEditingSiteContext, isLockedWhileEditingSiteContext);

    public ICommandState IsLockedInArtisticMode(bool isLockedInArtisticMode) =>
        Configure(ref _isLockedInArtisticMode, isLockedInArtisticMode);

    public ICommandState IsLockedDuringWorldUpdate(bool isLockedDuringWorldUpdate) =>
        Configure(ref _isLockedDuringWorldUpdate, isLockedDuringWorldUpdate);

    public ICommandState IsLockedDuringUploadsMigration(bool isLockedDuringUploadsMigration) =>
        Configure(ref _isLockedDuringUploadsMigration, isLockedDuringUploadsMigration);

    public ICommandState IsLockedWhenChaosGenAiIsDisabled(bool isLockedWhenChaosGenAiDisabled) =>
        Configure(ref _isLockedWhenChaosGenAiDisabled, isLockedWhenChaosGenAiDisabled);

    /// <summary>
    /// Checks whether the renderer is running and the required feature enabled before the licence.
    /// VerifyLicense(true) either throws or returns true, so the block below always runs once the
    /// licence passes. Its order differs from GetToolTip: uploads migration comes before capture,
    /// and the document-present check comes before the accessible check.
    /// </summary>
    public void VerifyCanExecute()
    {
        if (_requiresRenderer && !_instance.IsRunning)
        {
            throw new EltadorNotStartedException();
        }

        if (_requiredFeature?.IsEnabled == false)
        {
            throw new InvalidOperationException($"Required feature {_requiredFeature.Name} not enabled.");
        }

        if (VerifyLicense(true))
        {
            if (IsInLockedGuiMode())
            {
                // The message names the current GUI mode in localized text together with the
                // command title.
                var message = string.Format(
                    Commands.Shared_Error_LeaveModeConfirmation_Title,
                    _applicationState.GuiMode.ConvertToLocalizedText(),
                    _owner.Title);
                throw new CommandExecutionException(
                    _owner.GetType().Name,
                    message);
            }

            if (_isLockedInVR && _hmdState.IsEnabled)
            {
                throw new CommandExecutionException(
                    _owner.GetType().Name,
                    Commands.CommandLockedInVR_HelpText);
            }

            if (_isLockedWhileEditingSiteContext && (_siteContextState.IsEditModeEnabled || _siteContextState.IsImporting))
            {
                throw new CommandExecutionException(
                    _owner.GetType().Name,
                    string.Format(Commands.CommandLockedInSiteContext_HelpText, _owner.Title));
            }

            if (_isLockedInArtisticMode && _artisticModeSetting.Value.Value != ArtMode.Disabled)
            {
                throw new CommandExecutionException(
                    _owner.GetType().Name,
                    string.Format(Miscellaneous.Feature_UnavailableInArtisticModes_HelpText, GetFeatureName()));
            }

            if (_isLockedDuringWorldUpdate && Scene.IsUpdating(_instance))
            {
                throw new CommandExecutionException(
                    _owner.GetType().Name,
                    string.Format(Commands.Shared_Error_ExportInProgress_Body, _owner.Title));
            }

            if (_isLockedDuringUploadsMigration && _uploadsMigrationState.IsMigrating)
            {
                throw new CommandExecutionException(
                    _owner.GetType().Name,
                    string.Format(Commands.Shared_Error_UploadsMigrationInProgress_Body, _owner.Title));
            }

            if (_requiresApiCaptureState && !_apiCaptureState.IsAvailable)
            {
                throw new CommandExecutionException(
                    _owner.GetType().Name,
                    string.Format(Commands.Shared_Error_CaptureInProgress_Body, _owner.Title, _apiCaptureState.StateName));
            }

            if (_requiresDocument && _rendererActiveDocumentObserver.Source is null)
            {
                // default passes a null second argument, which string.Format writes as an empty
                // string.
                throw new CommandExecutionException(
                    _owner.GetType().Name,
                    string.Format(Commands.Shared_Error_DocumentClosed, _owner.Title, default));
            }

            // IsSourceAccessible may be null, and only true counts as accessible.
            if (_requiresAccessibleDocument && _rendererActiveDocumentObserver.IsSourceAccessible != true)
            {
                throw new CommandExecutionException(
                    _owner.GetType().Name,
                    string.Format(
                        Commands.Shared_Error_NoActiveDocument_ModeDisabled_Body,
                        _owner.Title,
                        default));
            }

            if (_isLockedWhenChaosGenAiDisabled && EnvironmentVariables.ChaosDisableGenAi)
            {
                throw new CommandExecutionException(
                    _owner.GetType().Name,
                    string.Format(Commands.Shared_Locked_ChaosDisabledGenAi_Body, _owner.Title));
            }
        }
    }

    /// <summary>
    /// Returns true when no licence check is configured, or when Check is null, because the
    /// null-conditional result is then null rather than false. Only a check that runs and returns
    /// false leads to false, or to an exception when throwException is set.
    /// </summary>
    public bool VerifyLicense(bool throwException)
    {
        if (_licensedFeature?.Check?.Invoke(_licenseLogic) == false)
        {
            if (throwException)
            {
                throw new EltadorLicenseInvalidException(_licensedFeature.Value.FeatureName ?? _owner.Title);
            }

            return false;
        }

        return true;
    }

    #endregion

    /// <summary>
    /// Each term is true when its condition is not configured, and &amp;&amp; stops at the first
    /// false term. For example, with no feature, renderer or licence condition, the first three
    /// terms are true without reading any state.
    /// </summary>
    private bool GetIsEnabled()
    {
        return
            (_requiredFeature?.IsEnabled ?? true) &&
            (!_requiresRenderer || _instance.IsRunning) &&
            VerifyLicense(false) &&
            (!_requiresApiCaptureState || _apiCaptureState.IsAvailable) &&
            !IsInLockedGuiMode() &&
            (!_isLockedInVR || !_hmdState.IsEnabled) &&
            (!_isLockedWhileEditingSiteContext || (!_siteContextState.IsEditModeEnabled && !_siteContextState.IsImporting)) &&
            (!_isLockedInArtisticMode || _artisticModeSetting.Value.Value == ArtMode.Disabled) &&
            (!_isLockedDuringWorldUpdate || !Scene.IsUpdating(_instance)) &&
            (!_isLockedDuringUploadsMigration || !_uploadsMigrationState.IsMigrating) &&
            (!_requiresDocument || _rendererActiveDocumentObserver.Source is not null) &&
            (!_requiresAccessibleDocument || _rendererActiveDocumentObserver.IsSourceAccessible == true) &&
            (!_isLockedWhenChaosGenAiDisabled || !EnvironmentVariables.ChaosDisableGenAi);
    }

    /// <summary>
    /// Returns the first matching reason in a fixed order, so with both the VR lock and artistic
    /// mode active the VR text wins. A disabled command can still get null, for example during a
    /// world update, uploads migration or with no document.
    /// </summary>
    private string? GetToolTip()
    {
        if (IsEnabled)
        {
            return null;
        }

        // Do not replace this with a call to requiredFeature.GetDisabledReasonString(),
        // it replicates the call in VerifyCanExecute()
        if (_requiredFeature?.IsEnabled == false)
        {
            return $"Required feature {_requiredFeature.Name} not enabled.";
        }

        if (_requiresRenderer && !_instance.IsRunning)
        {
            return Commands.Shared_EltadorNotStarted_Title;
        }

        if (!VerifyLicense(false))
        {
            return Licensing.Licensing_FunctionalityNotIncludedInLicense_HelpText;
        }

        if (IsInLockedGuiMode())
        {
            return string.Format(
                Commands.Shared_Error_LeaveModeConfirmation_Title,
                _applicationState.GuiMode.ConvertToLocalizedText(),
                _owner.Title);
        }

        if (_isLockedInVR && _hmdState.IsEnabled)
        {
            return Commands.CommandLockedInVR_HelpText;
        }

        if (_isLockedWhileEditingSiteContext && (_siteContextState.IsEditModeEnabled || _siteContextState.IsImporting))
        {
            return string.Format(Commands.CommandLockedInSiteContext_HelpText, _owner.Title);
        }

        if (_isLockedInArtisticMode && _artisticModeSetting.Value.Value != ArtMode.Disabled)
        {
            return string.Format(Miscellaneous.Feature_UnavailableInArtisticModes_HelpText, GetFeatureName());
        }

        if (_isLockedDuringWorldUpdate && Scene.IsUpdating(_instance))
        {
            // No tooltip shown here as sufficient information is displayed with popup notification
            return null;
        }

        if (_requiresApiCaptureState && !_apiCaptureState.IsAvailable)
        {
            return string.Format(Commands.Shared_Error_CaptureInProgress_Body, _owner.Title, _apiCaptureState.StateName);
        }

        if (_isLockedDuringUploadsMigration && _uploadsMigrationState.IsMigrating)
        {
            // No tooltip shown here as sufficient information is displayed with popup notification
            return null;
        }

        // This check comes before the document-present check, so with both flags set an
        // inaccessible source shows this text.
        if (_requiresAccessibleDocument && _rendererActiveDocumentObserver.IsSourceAccessible != true)
        {
            return Commands.Shared_Locked_NoDocument_Body;
        }

        if (_requiresDocument && _rendererActiveDocumentObserver.Source is null)
        {
            // No tooltip shown here as sufficient information is displayed with popup notification
            return null;
        }

        if (_isLockedWhenChaosGenAiDisabled && EnvironmentVariables.ChaosDisableGenAi)
        {
            return Commands.Shared_Locked_ChaosDisabledGenAi_Body;
        }

        return null;
    }

    /// <summary>
    /// Gives the name used in the artistic mode message. The two standalone export commands share
    /// one name, and any other command falls back to its Title.
    /// </summary>
    private string GetFeatureName()
    {
        return _owner switch
        {
            CapturePanoramaCommand _ => Commands.CapturePanorama_PanoramaExports_Name,
            StandaloneExportCommand or StandaloneWebExportCommand => Commands.StandaloneExport_Standalones_Name,
            EnableOrDisableHmdCommand _ => Commands.Hmd_VrMode_Name,
            _ => _owner.Title
        };
    }

    /// <summary>
    /// Ignores sender and arguments; every subscribed event just signals that IsEnabled should be
    /// read again.
    /// </summary>
    private void OnSetAvailability(object? sender, EventArgs e)
    {
        RaisePropertyChanged(nameof(IsEnabled));
    }

    /// <summary>
    /// Stores the value through SetProperty under the IsEnabled name, so watchers re-read
    /// availability. It returns the concrete type, so RequiresRendererDocument can chain a second
    /// Configure.
    /// </summary>
    private CommandState Configure<T>(ref T propertyVariable, T value)
    {
        _ = SetProperty(ref propertyVariable, value, nameof(IsEnabled));
        return this;
    }

    private bool IsInLockedGuiMode()
    {
        var lockedGuiModes = _lockedGuiModes;
        var applicationState = _applicationState;

        // Null locks nothing. Otherwise the command is locked when the current GUI mode is in the
        // array; for example, with Vr locked, entering Vr disables the command.
        return lockedGuiModes is not null && lockedGuiModes.Contains(applicationState.GuiMode);
    }
}
