// Stand-in for the maker's settings library: the field of view in degrees.
namespace Eltador.EltadorSettings.Setting;

public class FieldOfView() : SettingBase<float>(60f);
