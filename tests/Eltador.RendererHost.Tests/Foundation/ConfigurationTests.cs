/*
 * Checks the settings and configuration readers against real files in a fresh temporary folder.
 * Project settings are kept in an XML file under the local user data folder. Deployment settings
 * come from a JSON file in the machine folder. Renderer configuration comes from the shipped app
 * settings file plus a user copy. Each test changes settings through one object and then checks
 * them through a second object or the raw file, so what passes is what survives on disk.
 */
using Eltador.FileSystem;
using Eltador.License.Mac;
using Eltador.RendererHost.Configuration;
using Eltador.BasicTypes;

namespace Eltador.RendererHost.Tests.Foundation;

public class ConfigurationTests
{
    /// <summary>
    /// xUnit makes a new class instance for each test, so each test gets its own temporary folder
    /// and no settings file is shared between tests.
    /// </summary>
    private readonly TestDirectories _directories = new(TestEnvironment.NewTempDirectory());
    private readonly NativeFileSystemProvider _fileSystem = new();

    [Fact]
    public void ProjectSettings_AreSavedAndReadBack_WithTheProxyPasswordEncrypted()
    {
        // No Save call follows these setters, so the file read below only holds them if setting a
        // property already writes the file.
        var settings = new XmlProjectSettings(_fileSystem, _directories, new ListLogger());
        settings.WebProxySettings.UseSystemProxy = false;
        settings.WebProxySettings.Url = "proxy.local";
        settings.WebProxySettings.Port = 3128;
        settings.WebProxySettings.Password = "s3cret-proxy";
        settings.FeedbackName = "Ada";
        settings.LogLevel = LogLevel.Debug;
        settings.SetLastUsedPath("screenshots", _directories.Root);
        settings.AddSkippedVersion("2.1.0");

        // The raw text must not hold the plain password but must hold the newer encrypted element,
        // so the password travels only in encrypted form.
        var file = File.ReadAllText(Path.Combine(_directories.LocalUserData, "Eltador.config"));
        Assert.DoesNotContain("s3cret-proxy", file);
        Assert.Contains("LicProxyPasswordV2", file);

        // A second instance can only know these values from the file, so each check here covers
        // the full write and read.
        var reread = new XmlProjectSettings(_fileSystem, _directories, new ListLogger());
        Assert.False(reread.WebProxySettings.UseSystemProxy);
        Assert.Equal("proxy.local", reread.WebProxySettings.Url);
        Assert.Equal(3128, reread.WebProxySettings.Port);
        Assert.Equal("s3cret-proxy", reread.WebProxySettings.Password);
        Assert.Equal("Ada", reread.FeedbackName);
        Assert.Equal(LogLevel.Debug, reread.LogLevel);
        Assert.Equal(_directories.Root, reread.GetLastUsedPath("screenshots"));
        Assert.Contains("2.1.0", reread.SkippedVersions);
    }

    [Fact]
    public void ProjectSettings_LegacyPlainPassword_IsEncryptedOnlyOnceChanged()
    {
        // The folder is created by hand because the legacy file is written before any settings
        // object exists to create it.
        Directory.CreateDirectory(_directories.LocalUserData);
        var path = Path.Combine(_directories.LocalUserData, "Eltador.config");
        File.WriteAllText(path, "<ProjectSettings><LicProxyPassword>old</LicProxyPassword></ProjectSettings>");

        var settings = new XmlProjectSettings(_fileSystem, _directories, new ListLogger());
        Assert.Equal("old", settings.WebProxySettings.Password);
        // Saving with an unchanged password keeps the legacy plain element as it was; only a newly
        // set password is stored encrypted, and a fresh instance still reads it back.
        settings.Save();
        Assert.Contains("<LicProxyPassword>old</LicProxyPassword>", File.ReadAllText(path));

        settings.WebProxySettings.Password = "new";
        settings.Save();
        Assert.DoesNotContain(">new<", File.ReadAllText(path));
        Assert.Equal("new", new XmlProjectSettings(_fileSystem, _directories, new ListLogger()).WebProxySettings.Password);
    }

    [Fact]
    public void ProjectSettings_ForgetLastUsedPathsThatNoLongerExist()
    {
        var settings = new XmlProjectSettings(_fileSystem, _directories, new ListLogger());
        // The path names a folder that was never created, so the getter is expected to give null
        // rather than the stored path.
        settings.SetLastUsedPath("export", Path.Combine(_directories.Root, "gone"));

        Assert.Null(settings.GetLastUsedPath("export"));
    }

    [Fact]
    public void DeploymentSettings_AreReadFromTheMachineFile_AndFallBackToDefaults()
    {
        // Both licence folders point at the test root, which is where the deployment settings file
        // is written below.
        var machine = new LicenseDirectories(_directories.Root);
        var provider = new DeploymentSettingsMacProvider(machine, _fileSystem);
        var file = Path.Combine(_directories.Root, "deploymentSettings.json");

        // The provider was built before this file existed and the file is rewritten between
        // checks, so values are not cached at construction.
        File.WriteAllText(file, """{ "InstallerLanguage": "en-US", "SuppressFirstStepsWindow": true, "Telemetry": "Disabled" }""");
        Assert.Equal("en-US", provider.InstallerLanguage);
        Assert.True(provider.SuppressFirstStepsWindow);
        Assert.Equal(TelemetryMode.Disabled, provider.Telemetry);

        // Invalid JSON gives the defaults, a null language and a false flag, instead of throwing.
        File.WriteAllText(file, "{ not json");
        Assert.Null(provider.InstallerLanguage);
        Assert.False(provider.SuppressFirstStepsWindow);
    }

    [Fact]
    public void RendererConfiguration_UserFileOverridesTheShippedOne_AndSaveWritesIt()
    {
        // Only the shipped file exists at this point, so the user configuration falls back to its
        // values.
        File.WriteAllText(_directories.AppSettingsJson,
            """{ "Renderer": { "RootDir": "R", "BinariesDir": "B", "TexturesDir": "T" } }""");
        var provider = new EltadorConfigurationProvider(_directories, _fileSystem);
        Assert.Equal("R", provider.GetUserConfiguration().Renderer.RootDir);

        // Created here so SaveUserConfiguration has a folder to write the user file into.
        Directory.CreateDirectory(_directories.LocalUserData);
        var user = provider.GetAppConfiguration();
        user.Renderer.RootDir = "Custom";
        provider.SaveUserConfiguration(user);

        // After saving, the user read gives the new value while the app read still gives the
        // shipped one, so saving leaves the shipped file unchanged.
        Assert.Equal("Custom", provider.GetUserConfiguration().Renderer.RootDir);
        Assert.Equal("R", provider.GetAppConfiguration().Renderer.RootDir);
    }

    [Fact]
    public void RendererConfiguration_MissingKey_Throws()
    {
        // BinariesDir and TexturesDir are left out, and reading the configuration throws
        // InvalidOperationException rather than giving null values.
        File.WriteAllText(_directories.AppSettingsJson, """{ "Renderer": { "RootDir": "R" } }""");
        var provider = new EltadorConfigurationProvider(_directories, _fileSystem);

        Assert.Throws<InvalidOperationException>(() => provider.GetAppConfiguration());
    }

    /// <summary>
    /// Points both the machine and the user licence folder at one path, so the deployment settings
    /// file has a single place to be.
    /// </summary>
    private sealed class LicenseDirectories(string machine) : ILicenseStorageDirectories
    {
        public string MachineDirectory => machine;
        public string UserDirectory => machine;
    }
}
