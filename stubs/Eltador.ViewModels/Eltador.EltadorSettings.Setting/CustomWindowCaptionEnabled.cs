// Stand-in for the maker's settings library: whether the renderer window shows a custom caption.
namespace Eltador.EltadorSettings.Setting;

public class CustomWindowCaptionEnabled() : SettingBase<bool>(false);
