// Stand-in for the maker's settings library: the image shown over the renderer.
namespace Eltador.EltadorSettings.Setting;

public class CustomUiOverlayFile() : SettingBase<string>("");
