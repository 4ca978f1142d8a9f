/*
 * Checks the version stamp of the test build, the language list and its change rules, and the
 * listing of horizon textures with renderer-relative paths.
 */
using Eltador.RendererHost.EltadorSettings;

namespace Eltador.RendererHost.Tests.Foundation;

public class VersionAndLanguageTests
{
    [Fact]
    public void VersionReader_ReadsTheStampedBuildTimeAndVersion()
    {
        var reader = new VersionReader();

        // The build time must be UTC and within the last day, which holds only for a build made
        // within that day.
        Assert.InRange(reader.BuildTime, DateTime.UtcNow.AddDays(-1), DateTime.UtcNow);
        Assert.Equal(DateTimeKind.Utc, reader.BuildTime.Kind);
        Assert.EndsWith("(UTC)", reader.ReadBuildDate());
        Assert.Equal("1.0.0.1", reader.ReadProductVersion());
        Assert.StartsWith("1.0.0", reader.ReadTechnicalVersion());
    }

    [Fact]
    public void Languages_StartWithTheNeutralLanguage_AndAcceptOnlySupportedOnesOnce()
    {
        var provider = new LanguagesProvider();
        Assert.Equal("en-US", provider.ActiveLanguage.Name);
        Assert.Contains(provider.SupportedLanguages, c => c.Name == "en-US");

        // An unsupported name throws ArgumentException, and setting the language that is already
        // active throws InvalidOperationException.
        Assert.Throws<ArgumentException>(() => provider.SetActiveLanguage("xx-XX"));
        provider.SetActiveLanguage("en-US");
        Assert.Throws<InvalidOperationException>(() => provider.SetActiveLanguage("en-US"));
    }

    [Fact]
    public void HorizonTextures_AreListedRelativeToTheRenderer()
    {
        var directories = new TestDirectories(TestEnvironment.NewTempDirectory());
        var provider = new HorizonTexturesProvider(directories);
        Directory.CreateDirectory(provider.AbsolutePath);
        File.WriteAllText(Path.Combine(provider.AbsolutePath, "sky.png"), "");

        // A texture's id is its file name without extension, and its file name is a backslash path
        // relative to the renderer folder, not the absolute path.
        var texture = Assert.Single(provider.GetAvailableTextures());

        Assert.Equal("sky", texture.Id);
        Assert.StartsWith("..\\Textures\\Horizons\\", texture.FileName);
        Assert.EndsWith("sky.png", texture.FileName);
    }
}
