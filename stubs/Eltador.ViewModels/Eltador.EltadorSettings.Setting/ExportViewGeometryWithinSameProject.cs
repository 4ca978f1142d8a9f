// Stand-in for the maker's settings library: whether each view switch re-exports the geometry.
namespace Eltador.EltadorSettings.Setting;

public class ExportViewGeometryWithinSameProject() : SettingBase<bool>(false);
