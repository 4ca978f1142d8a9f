// Stand-in for the maker's UI library: the account window. The account page shows the signed-in
// user; the uploads page lists the local and cloud panoramas and the web standalones through the
// program's providers, deletes an entry through its provider where that provider can, and moves
// the older uploads to the account through the migration controller.
using Avalonia.Controls;
using Eltador.Accounts.Services;
using Eltador.Progress;
using Eltador.ViewModels.Panorama;
using Eltador.ViewModels.UploadsMigration;
using Eltador.ViewModels.WebStandalone;

namespace Eltador.Views.Settings.Account;

public class AccountSettingsWindow(
    IChaosAccountManager accountManager,
    ILocalPanoramaProvider localPanoramas,
    IAccountPanoramaProvider accountPanoramas,
    IOnlineWebStandaloneProvider onlineStandalones,
    IAccountWebStandaloneProvider accountStandalones,
    IUploadsMigrationController migrationController) : TextWindow("Account")
{
    private int _shown;
    private string? _status;

    public string Page { get; private set; } = "Account";

    public void NavigateToAccount() => ShowPage("Account");

    public void NavigateToUploadManagement() => ShowPage("Uploads");

    /// <summary>Reads the page's entries, then replaces the window's lines, unless another page was asked for meanwhile.</summary>
    private async void ShowPage(string page)
    {
        Page = page;
        var shown = ++_shown;
        var rows = new List<(string Text, string? Action, Func<Task>? Run)>();
        try
        {
            await accountManager.EnsureInitializedAsync();
            if (page == "Account")
            {
                rows.Add((accountManager.Account is { } account ? $"Signed in as {account.Name} ({account.Email})" : "Not signed in", null, null));
            }
            else
            {
                await ListUploadsAsync(rows);
            }
        }
        catch (Exception exception)
        {
            rows.Add(($"The {page.ToLowerInvariant()} page could not be read: {exception.Message}", null, null));
        }

        if (shown != _shown)
        {
            return;
        }

        Lines.Children.Clear();
        if (_status is not null)
        {
            AddLine(_status);
        }

        foreach (var (text, action, run) in rows)
        {
            AddLine(text);
            if (action is not null && run is not null)
            {
                var button = new Button { Content = action };
                button.Click += async (_, _) => await RunAsync(button, action, run);
                Lines.Children.Add(button);
            }
        }
    }

    private async Task ListUploadsAsync(List<(string Text, string? Action, Func<Task>? Run)> rows)
    {
        var localFiles = localPanoramas.GetPanoramaFiles();
        var panoramas = new Dictionary<string, PanoramaData>();
        foreach (var file in localFiles)
        {
            panoramas[file] = await localPanoramas.ReadPanoramaMetaDataAsync(file);
        }

        // Links the local panoramas to the cloud's and adds those only in the cloud.
        await accountPanoramas.AdjustForUploadedPanoramasAsync(panoramas);
        foreach (var (key, panorama) in panoramas)
        {
            var name = $"panorama {panorama.ProjectName}";
            if (localFiles.Contains(key))
            {
                var link = panorama.AccountViewLink is { } view ? $", in the account: {view}" : "";
                rows.Add(($"Local {name} ({Path.GetFileName(key)}, {panorama.TimeOfCreation:g}){link}", $"Delete {name}", () => DeleteLocal(key)));
            }
            else
            {
                var where = panorama.IsLegacyPanorama ? "online" : "in the account";
                rows.Add(($"Cloud {name} ({panorama.TimeOfCreation:g}), {where}: {panorama.AccountViewLink}",
                    accountPanoramas.SupportsModification ? $"Delete {name}" : null, () => accountPanoramas.DeleteAsync(panorama)));
            }
        }

        foreach (var package in await onlineStandalones.GetAllAsync())
        {
            var name = $"web standalone {package.ProjectName}";
            rows.Add(($"Online {name}: {package.ViewLink}", $"Delete {name}", () => onlineStandalones.DeleteAsync(package.Id, package.Owner!)));
        }

        // The account's web standalones cannot be deleted from here: its provider does not support it.
        foreach (var package in await accountStandalones.GetAllAsync())
        {
            rows.Add(($"Account web standalone {package.ProjectName}: {package.ViewLink}", null, null));
        }

        if (rows.Count == 0)
        {
            rows.Add(("No uploads.", null, null));
        }

        rows.Add(("Older uploads can be moved to the account.", "Move uploads to the account", MigrateAsync));
    }

    private Task DeleteLocal(string file)
    {
        localPanoramas.Delete(file);
        return Task.CompletedTask;
    }

    private async Task MigrateAsync()
    {
        var result = await migrationController.MigrateUploadsAsync(new ProgressInfo(), CancellationToken.None);
        var failed = result.FailedPanoramas.Count + result.FailedGalleries.Count + result.FailedStandalones.Count;
        _status = failed == 0 ? "The uploads were moved to the account." : $"{failed} uploads could not be moved to the account.";
    }

    private async Task RunAsync(Button button, string action, Func<Task> run)
    {
        button.IsEnabled = false;
        _status = null;
        try
        {
            await run();
        }
        catch (Exception exception)
        {
            _status = $"{action} failed: {exception.Message}";
        }

        ShowPage(Page);
    }
}
