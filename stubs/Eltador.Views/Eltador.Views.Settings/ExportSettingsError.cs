// Stand-in for the maker's UI library: a setting whose file an export cannot find.
namespace Eltador.Views.Settings;

public class ExportSettingsError
{
    /// <summary>The setting's display name.</summary>
    public string? Setting { get; set; }
    public string? FilePath { get; set; }
}
