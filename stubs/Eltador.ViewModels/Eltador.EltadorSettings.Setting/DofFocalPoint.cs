// Stand-in for the maker's settings library: the depth-of-field focal distance in metres.
namespace Eltador.EltadorSettings.Setting;

public class DofFocalPoint() : SettingBase<float>(10f);
