// Stand-in for the maker's settings library: renderer console commands as text, the setting and
// its value separated by a space (the form of the renderer's .cfg files).
namespace Eltador.EltadorSettings;

public static class RendererSettingsCommandHelper
{
    /// <summary>"r_dlss" and "1" give "r_dlss 1"; an empty value gives the setting alone.</summary>
    public static string ParseAsCommand(string setting, string? value) =>
        string.IsNullOrEmpty(value) ? setting : $"{setting} {value}";
}
