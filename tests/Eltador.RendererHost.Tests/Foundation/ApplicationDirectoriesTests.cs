/*
 * Checks the directory creator against real folders under a fresh temporary root. It must make
 * each application folder, leave no files behind in the Documents folders and keep an existing
 * settings file. When a file sits where a folder belongs, it must fail with a specific exception.
 * The last test reads the real ApplicationDirectories on Linux.
 */
using Eltador.FileSystem;

namespace Eltador.RendererHost.Tests.Foundation;

public class ApplicationDirectoriesTests
{
    [Fact]
    public void Creator_MakesEveryFolder_AndLeavesNoProbeFiles()
    {
        var directories = new TestDirectories(TestEnvironment.NewTempDirectory());

        // The constructor does all the work, and the instance itself is discarded.
        _ = new ApplicationDirectoriesCreator(directories, new NativeFileSystemProvider(), new WarningsProvider(), new ListLogger());

        foreach (var folder in new[] { directories.Logs, directories.Cache, directories.RendererWriteable, directories.UserFolder })
        {
            Assert.True(Directory.Exists(folder), folder);
        }

        // The settings file's path must not be made into a folder.
        Assert.False(Directory.Exists(directories.AppSettingsJson));
        Assert.Empty(Directory.GetFiles(directories.UserDocuments));
        // These subfolders must also exist, since GetFiles throws on a missing directory.
        Assert.Empty(Directory.GetFiles(Path.Combine(directories.UserDocuments, "Panoramas")));
        Assert.Empty(Directory.GetFiles(Path.Combine(directories.UserDocuments, "Settings")));
    }

    [Fact]
    public void Creator_KeepsAnExistingSettingsFile()
    {
        var directories = new TestDirectories(TestEnvironment.NewTempDirectory());
        var settings = Path.Combine(directories.UserDocuments, "Settings", "settings.json");
        Directory.CreateDirectory(Path.GetDirectoryName(settings)!);
        File.WriteAllText(settings, "{}");

        _ = new ApplicationDirectoriesCreator(directories, new NativeFileSystemProvider(), new WarningsProvider(), new ListLogger());

        Assert.Equal("{}", File.ReadAllText(settings));
    }

    [Fact]
    public void Creator_ReportsUnusableFolders()
    {
        var directories = new TestDirectories(TestEnvironment.NewTempDirectory());
        Directory.CreateDirectory(directories.UserDocuments);
        // Puts a file named Settings where the creator expects a folder.
        File.WriteAllText(Path.Combine(directories.UserDocuments, "Settings"), "not a folder");
        var fileSystem = new NativeFileSystemProvider();

        // Off Windows a Documents problem stops the start.
        Assert.Throws<DocumentsDirectoryAccessException>(() =>
            new ApplicationDirectoriesCreator(directories, fileSystem, new WarningsProvider(), new ListLogger()));

        var blocked = new TestDirectories(TestEnvironment.NewTempDirectory());
        // Puts a file at the cache path; the exception must name that path.
        File.WriteAllText(blocked.Cache, "not a folder");
        var error = Assert.Throws<ApplicationDirectoryException>(() =>
            new ApplicationDirectoriesCreator(blocked, fileSystem, new WarningsProvider(), new ListLogger()));
        Assert.Equal(blocked.Cache, error.Directory);
    }

    [Fact]
    public void ApplicationDirectories_OnLinux_LiveUnderHome_AndReadTheShippedSettings()
    {
        IApplicationDirectories directories = new ApplicationDirectories();

        Assert.StartsWith(TestEnvironment.Home, directories.LocalUserData);
        Assert.StartsWith(TestEnvironment.Home, ApplicationDirectories.Logs);
        Assert.Equal(Path.Combine(AppContext.BaseDirectory, "Renderer", "Binaries"), directories.RendererBinaries);
        // The main log folder comes before the fallback.
        Assert.Equal([ApplicationDirectories.Logs, ApplicationDirectories.LogsFallback], directories.GetLogsDirectories());
    }
}
