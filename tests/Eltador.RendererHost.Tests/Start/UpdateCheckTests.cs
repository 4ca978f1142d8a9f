/*
 * Writes a versions file holding one important 1.2.0 release for the current platform into the
 * Versioning folder of the local cloud root. It then builds the renderer container and checks that
 * the update check offers that release. Once the version is added to the skipped versions in
 * project settings, the same provider stops offering it.
 */
using System.Text.Json;
using Autofac;
using Eltador.Endpoints;
using Eltador.RendererHost.Tests.Renderer;
using Eltador.Versioning.Client;
using Eltador.Versioning.Dto;
using Eltador.ViewModels;

namespace Eltador.RendererHost.Tests.Start;

/// <summary>The update check at the start, against the versions file of the versioning replacement.</summary>
public class UpdateCheckTests
{
    [Fact]
    public async Task ANewerImportantVersion_IsOffered_UnlessItWasSkipped()
    {
        // The file is written where LocalCloudFolder's default root puts the Versioning folder,
        // under the name the versioning client reads.
        var versions = Directory.CreateDirectory(Path.Combine(new LocalCloudFolder().Root, "Versioning")).FullName;
        // The platform is picked at run time so the release matches the machine: MacOS on macOS,
        // Windows on any other system.
        var release = new UpdateDataResponse { Version = "1.2.0", IsImportant = true, Platform = OperatingSystem.IsMacOS() ? Platform.MacOS : Platform.Windows, DownloadUrl = "https://example.com/Eltador-1.2.0" };
        File.WriteAllText(Path.Combine(versions, VersioningClient.VersionsFileName), JsonSerializer.Serialize(new[] { release }));
        await using var session = new RendererSession();
        await using var container = RendererContainer.Build(session, new TestCad(), new TestDirectories(TestEnvironment.NewTempDirectory()));
        var updates = container.Resolve<IUpdateStatusProvider>();

        Assert.True(await updates.CheckForUpdatesAsync());
        // The skip goes through the same container, so the second check sees it and returns false.
        container.Resolve<IProjectSettings>().AddSkippedVersion("1.2.0");
        Assert.False(await updates.CheckForUpdatesAsync());
    }
}
