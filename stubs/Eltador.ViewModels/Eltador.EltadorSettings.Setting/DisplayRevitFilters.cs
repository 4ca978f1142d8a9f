// Stand-in for the maker's settings library: whether the host's graphics overrides are shown.
namespace Eltador.EltadorSettings.Setting;

public class DisplayRevitFilters() : SettingBase<bool>(false);
