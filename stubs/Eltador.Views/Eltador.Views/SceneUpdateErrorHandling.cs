// Stand-in for the maker's UI library: reports models whose renderer update failed, once per model.
using Eltador.AvaloniaTheme.WindowsInterop;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Eltador.Accounts.Services;
using Eltador.AvaloniaTheme;
using Eltador.EltadorSettings;
using Eltador.FeatureFlags;
using Eltador.ViewModels;

namespace Eltador.Views;

public static class SceneUpdateErrorHandling
{
    public static void HandleRendererUpdateErrors(bool closed, Task<UpdateResult> updateTask, HashSet<object> knownFailedModelKeys,
        ICadEnvironment cadEnvironment, IFeatureFlagProvider featureFlagProvider, ILogger logger, ISettingsDataProvider settingsDataProvider,
        ShellExecutor shellExecutor, IStorageProvider storageProvider, IChaosAccountManager accountManager,
        Func<string, object?, Action<MessageBoxFooterBuilder>, Control?, Task<DialogResult>> showDialogAsync)
    {
        if (closed || !updateTask.IsCompletedSuccessfully)
        {
            if (updateTask.Exception is { } exception)
            {
                logger.LogException(exception);
            }
            return;
        }

        var newFailures = updateTask.Result.FailedModels.Where(f => knownFailedModelKeys.Add(f.Key)).ToArray();
        if (newFailures.Length == 0)
        {
            return;
        }

        foreach (var failure in newFailures)
        {
            logger.LogException(failure.Value, $"Renderer update of model '{failure.Key}' failed.", LogLevel.Error);
        }

        var body = string.Join(Environment.NewLine, newFailures.Select(f => $"{f.Key}: {f.Value.Message}"));
        Avalonia.Threading.Dispatcher.UIThread.Post(() => _ = showDialogAsync(cadEnvironment.HostBrandName, body, b => b.WithOkButton(), MessageBox.ErrorIcon));
    }
}
