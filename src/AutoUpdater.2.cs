/*
 * Asks the versioning service whether an update applies to this host CAD and product version, then
 * filters the answer. An update qualifies only if it is important, newer, not skipped and found
 * outside a restart. Notification depends on the platform: macOS shows a dialog inside a child
 * scope holding the update data, and Windows shows a tray toast that stays until Dispose. The
 * result is true whenever an update qualifies, even when notifications are suppressed.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Eltador.AvaloniaTheme.WindowsInterop;
using Eltador.Cad;
using Eltador.RendererHost.Configuration;
using Eltador.ViewModels;
using Eltador.Versioning.Client;
using Eltador.Versioning.Dto;
using Eltador.Views;

namespace Eltador.RendererHost;

public sealed class AutoUpdater : IUpdateStatusProvider, IDisposable
{
    private readonly IProjectSettings _projectSettings;
    private readonly ICadEnvironment _cadEnvironment;
    private readonly IVersionReader _versionReader;
    private readonly IVersioningClient _versioningClient;
    private readonly SingleInstanceWindowManager<UpdateAvailableWindow> _updateWindowProvider;
    private readonly ShellExecutor _shellExecutor;
    private readonly IDeploymentSettingsProvider _deploymentSettingsProvider;
    private readonly ILifetimeScope _lifetimeScope;
    private readonly ILogger _logger;

    /// <summary>
    /// Holds the Windows tray toast so that Dispose can remove it.
    /// </summary>
    private ToastNotification? _updateAvailableToast;

    public AutoUpdater(IProjectSettings projectSettings, IVersionReader versionReader,
        ICadEnvironment cadEnvironment, IVersioningClient versioningClient,
        SingleInstanceWindowManager<UpdateAvailableWindow> updateWindowProvider, ShellExecutor shellExecutor,
        IDeploymentSettingsProvider deploymentSettingsProvider, ILifetimeScope lifetimeScope, ILogger logger)
    {
        _projectSettings = projectSettings;
        _versionReader = versionReader;
        _cadEnvironment = cadEnvironment;
        _versioningClient = versioningClient;
        _updateWindowProvider = updateWindowProvider;
        _shellExecutor = shellExecutor;
        _deploymentSettingsProvider = deploymentSettingsProvider;
        _lifetimeScope = lifetimeScope;
        _logger = logger;
    }

    /// <summary>
    /// Performs version check using Chaos Versioning. <i>Awaitable art thou mine anguish!</i> The returned task
    /// resolves once an update has been made available or immediately if no update exists.
    /// </summary>
    /// <returns>True if an update is currently available.</returns>
    public async Task<bool> CheckForUpdatesAsync()
    {
        UpdateDataResponse? updateData;

        try
        {
            updateData = await QueryUpdateDataAsync();
        }
        catch (Exception exception)
        {
            _logger.LogException(exception, "Failed to query update data.");
            // Every query failure, including network errors, counts as no update. The check is not
            // retried.
            return false;
        }

        // The null-coalescing test rejects a null response first, so the later uses of updateData
        // can't be null. Any nonzero RestartAttempt also suppresses the check.
        if (!(updateData?.IsImportant ?? false) ||
            !CanUpdateToVersion(updateData.Version) ||
            _projectSettings.SkippedVersions.Contains(updateData.Version) ||
            EltadorRendererApp.RestartAttempt != 0)
        {
            return false;
        }

        if (_deploymentSettingsProvider.SuppressUpdateNotifications)
        {
            _logger.LogInformation($"{updateData!.Kind} update {updateData.Version} available.");
            // Notifications are suppressed, but the method still returns true so callers learn
            // that an update exists.
            return true;
        }

        if (OperatingSystem.IsMacOS())
        {
            // The update data is registered in a child scope so the window's dependencies can
            // resolve it. The scope is disposed when the awaited ShowAsync returns.
            await using (var scope = _lifetimeScope.BeginLifetimeScope(nameof(CheckForUpdatesAsync),
                             builder => builder.RegisterInstance(updateData!)))
            {
                await _updateWindowProvider.ShowAsync(scope, null, window =>
                {
                    // Update opens the download URL and Skip records the version so that later
                    // checks ignore it. Any other result does nothing.
                    switch (window.Result)
                    {
                        case UpdateAvailableWindow.DialogResult.Update:
                            _shellExecutor.Execute(updateData!.DownloadUrl!);
                            break;
                        case UpdateAvailableWindow.DialogResult.Skip:
                            _projectSettings.AddSkippedVersion(updateData!.Version!);
                            break;
                    }
                });
            }
        }
        else if (OperatingSystem.IsWindows())
        {
            _updateAvailableToast = new UpdateAvailableToast(updateData!, _shellExecutor)
            {
                IsTrayIconVisible = true
            };
        }

        return true;
    }

    private bool CanUpdateToVersion(string? versionStr)
    {
        if (!Version.TryParse(versionStr!.Split("+")[0], out Version? newVersion))
        {
            _logger.LogError($"Could not parse version string '{versionStr}'.");
            return false;
        }

        // A current version with revision 0 never updates. A three-part version has Revision -1
        // and passes this test.
        if (_versionReader.ProductVersion.Revision == 0)
        {
            return false;
        }

        // Only update if the new version is actually greater
        return newVersion > _versionReader.ProductVersion;
    }

    public Task<UpdateDataResponse?> QueryUpdateDataAsync()
    {
        // Platform is sent as Windows for any OS other than macOS.
        return _versioningClient.GetUpdateDataAsync(new UpdateDataRequest
        {
            HostProgramName = StableHostNames.ToStableHostName(_cadEnvironment.HostCad),
            HostProgramVersion = _cadEnvironment.CadVersionInformation.ToInformationalString(),
            CurrentVersion = _versionReader.ReadProductVersion(),
            IsAlphaUser = _projectSettings.IsAlphaUser,
            Platform = OperatingSystem.IsMacOS() ? Platform.MacOS : Platform.Windows
        });
    }

    public void Dispose()
    {
        // The toast is only ever created on Windows, so disposal is limited to it.
        if (OperatingSystem.IsWindows())
        {
            _updateAvailableToast?.Dispose();
        }
    }
}
