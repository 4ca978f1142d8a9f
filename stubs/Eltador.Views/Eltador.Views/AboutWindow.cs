// Stand-in for the maker's UI library: the About window, with the program's version.
namespace Eltador.Views;

public class AboutWindow : TextWindow
{
    public AboutWindow(IVersionReader versionReader) : base("About Eltador")
    {
        AddLine($"Eltador {versionReader.ReadProductVersion()}");
        AddLine($"Build {versionReader.ReadTechnicalVersion()}, {versionReader.ReadBuildDate()}");
    }
}
