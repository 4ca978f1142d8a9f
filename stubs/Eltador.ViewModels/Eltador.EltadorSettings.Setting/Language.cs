// Stand-in for the maker's settings library: the interface language.
namespace Eltador.EltadorSettings.Setting;

public class Language() : SettingBase<string>("en-US");
