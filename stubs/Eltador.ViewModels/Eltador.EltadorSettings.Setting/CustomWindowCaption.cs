// Stand-in for the maker's settings library: the custom renderer window caption.
namespace Eltador.EltadorSettings.Setting;

public class CustomWindowCaption() : SettingBase<string>("");
