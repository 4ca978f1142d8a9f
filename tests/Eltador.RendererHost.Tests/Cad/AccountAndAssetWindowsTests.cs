/*
 * Drives the upload-management, account and link-family windows headlessly through their
 * single-instance window managers. The managers are resolved from a container whose uploads live
 * in the test's temporary folders. Each test seeds uploads through the panorama and web-standalone
 * providers and opens a window with an activation callback that picks its page. It then reads text
 * lines and buttons from the window's logical tree and raises button clicks. Eventually polls for
 * pages that fill or change after a click, and awaiting the task ShowAsync returned waits for the
 * window to close.
 */
using Autofac;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Eltador.Cad.Assets;
using Eltador.Progress;
using Eltador.RendererHost.Tests.Renderer;
using Eltador.RendererHost.Tests.Uploads;
using Eltador.ViewModels.Panorama;
using Eltador.ViewModels.WebStandalone;
using Eltador.Views;
using Eltador.Views.Revit;
using Eltador.Views.Settings.Account;
using Eltador.WebStandalone.Dto;

namespace Eltador.RendererHost.Tests.Cad;

/// <summary>
/// The windows of CAD's user area, upload management and link-asset requests, shown the way the
/// app shows them (single-instance window manager, its onActivated and onClosed), over the
/// program's uploads with the cloud in the test's folder.
/// </summary>
[Collection(RendererCollection.Name)]
public class AccountAndAssetWindowsTests
{
    /// <summary>
    /// Gives each test instance a fresh temporary root, and xUnit makes one instance per test, so
    /// tests don't share uploads.
    /// </summary>
    private readonly TestDirectories _directories = new(TestEnvironment.NewTempDirectory());

    [AvaloniaFact]
    public async Task UploadManagement_ListsTheUploads_AndDeletesThroughTheProviders_AndUserAreaShowsTheUser()
    {
        using var container = await BuildAsync();
        // Add returns the local file's path, which is checked for deletion later.
        var localFile = container.Resolve<ILocalPanoramaProvider>().Add(UploadsTests.NewPanorama("House"))!;
        await container.Resolve<IAccountPanoramaProvider>().UploadAsync(UploadsTests.NewPanorama("Shed"), new Progress<ByteCountProgress>());
        var online = container.Resolve<IOnlineWebStandaloneProvider>();
        var garden = await online.UploadAsync(new UploadPackageData([1, 2, 3], "Garden", "7.0"), new Progress<ByteCountProgress>(), default);
        await container.Resolve<IAccountWebStandaloneProvider>().UploadAsync(new UploadPackageData([4], "Barn", "7.0"), new Progress<ByteCountProgress>(), default);
        var manager = container.Resolve<SingleInstanceWindowManager<AccountSettingsWindow>>();

        var closed = manager.ShowAsync(null, w => w.NavigateToUploadManagement(), null);
        var window = manager.Window!;

        await Eventually.TrueAsync(() => Lines(window).Count(l => l.Contains("House") || l.Contains("Shed") || l.Contains("Garden") || l.Contains("Barn")) == 4,
            "the local and cloud panoramas and both web standalones are listed");
        // Only the local panorama and the online web standalone get delete buttons here. The cloud
        // panorama Shed and the account standalone Barn are listed without one.
        Assert.Equal(["Delete panorama House", "Delete web standalone Garden", "Move uploads to the account"], Buttons(window).Select(b => (string)b.Content!));
        Click(window, "Delete panorama House");
        await Eventually.TrueAsync(() => !File.Exists(localFile) && !Lines(window).Any(l => l.Contains("House")), "the local panorama is deleted");
        Click(window, "Delete web standalone Garden");
        await Eventually.TrueAsync(() => !File.Exists(garden.Location.LocalPath) && !Lines(window).Any(l => l.Contains("Garden")),
            "the web standalone is gone from the cloud folder");
        // The provider's own listing confirms the deletion beyond what the page shows.
        Assert.Empty(await online.GetAllAsync());

        // CAD's user area request, while the window is open, turns it to the account page.
        _ = manager.ShowAsync(null, w => w.NavigateToAccount(), null);
        // The second ShowAsync reuses the open window, so the same window reference now holds only
        // the account line.
        await Eventually.TrueAsync(() => Lines(window).SequenceEqual([$"Signed in as {Environment.UserName} ({Environment.UserName}@localhost)"]),
            "the account page shows the signed-in user");
        window.Close();
        await closed;
    }

    [AvaloniaFact]
    public async Task UploadManagement_MovesTheOlderUploadsToTheAccount()
    {
        using var container = await BuildAsync();
        var upload = await container.Resolve<IOnlineWebStandaloneProvider>()
            .UploadAsync(new UploadPackageData([1, 2, 3], "Garden", "7.0"), new Progress<ByteCountProgress>(), default);
        var manager = container.Resolve<SingleInstanceWindowManager<AccountSettingsWindow>>();
        var closed = manager.ShowAsync(null, w => w.NavigateToUploadManagement(), null);
        var window = manager.Window!;
        await Eventually.TrueAsync(() => Buttons(window).Any(b => "Move uploads to the account".Equals(b.Content)), "the page is listed");

        Click(window, "Move uploads to the account");

        // The first line switches to the completion message once the move finishes.
        await Eventually.TrueAsync(() => Lines(window).FirstOrDefault() == "The uploads were moved to the account.", "the migration ends");
        var package = Assert.Single(await container.Resolve<IAccountWebStandaloneProvider>().GetAllAsync());
        // The package keeps its id across the move and is marked as hosted in collaboration.
        Assert.Equal((upload.Id, true), (package.Id, package.IsHostedInCollaboration));
        Assert.Empty(await container.Resolve<IOnlineWebStandaloneProvider>().GetAllAsync());
        Assert.Contains(Lines(window), l => l.StartsWith("Account web standalone Garden"));
        window.Close();
        await closed;
    }

    [AvaloniaFact]
    public async Task LinkAssetToFamily_TheChosenFamilyIsHandedBackOnClose()
    {
        using var container = await BuildAsync();
        var request = new LinkAssetToFamilyEventArgs("Armchair", ["Chair", "Sofa"]);
        var manager = container.Resolve<SingleInstanceWindowManager<LinkFamilyToAssetWindow>>();

        // The close callback copies the window's choice into the request, so the request carries
        // the chosen family once the window has closed.
        var closed = manager.ShowAsync(null, w => w.Load(request.AssetToLink, request.AvailableFamilies), w => request.SelectedFamily = w.SelectedFamily);
        var window = manager.Window!;
        Assert.Equal(["Chair", "Sofa"], Buttons(window).Select(b => (string)b.Content!));
        // Picking a family closes the window by itself, so awaiting closed needs no Close call.
        Click(window, "Sofa");
        await closed;

        Assert.Equal("Sofa", request.SelectedFamily);
        Assert.False(manager.IsOpen);
    }

    /// <summary>
    /// Builds the uploads container over the test's folders and makes it the current Avalonia
    /// context. Tests call this before resolving any window manager.
    /// </summary>
    private async Task<IContainer> BuildAsync()
    {
        var container = await UploadsRegistrations.BuildAsync(_directories);
        AvaloniaContext.Current = AvaloniaContext.FromScope(container);
        return container;
    }

    /// <summary>
    /// Only TextBlocks whose direct parent is a StackPanel count as lines, in logical-tree order. A
    /// null Text becomes an empty string.
    /// </summary>
    private static List<string> Lines(Window window) =>
        window.GetLogicalDescendants().OfType<TextBlock>().Where(t => t.Parent is StackPanel).Select(t => t.Text ?? "").ToList();

    private static List<Button> Buttons(Window window) => window.GetLogicalDescendants().OfType<Button>().ToList();

    /// <summary>
    /// Single fails the test when no button, or more than one, has exactly that content.
    /// </summary>
    private static void Click(Window window, string content) =>
        Buttons(window).Single(b => content.Equals(b.Content)).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
}
