// Stand-in for the maker's settings library: the kinds of user file a setting can name. Alias names
// share one value.
namespace Eltador.EltadorSettings;

public enum SettingsFileType
{
    LoadingBackgroundJpg,
    UiOverlayJpg,
    Overlay = UiOverlayJpg,
    SkyboxJpg,
    Skybox = SkyboxJpg,
    ExportBrandingIconPNG,
}
