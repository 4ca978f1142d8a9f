// Stand-in for the maker's settings library: whether screenshots are written with their layers.
namespace Eltador.EltadorSettings.Setting;

public class ExportBackgroundMask() : SettingBase<bool>(false);
