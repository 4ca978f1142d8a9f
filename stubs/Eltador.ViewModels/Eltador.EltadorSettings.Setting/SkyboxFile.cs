// Stand-in for the maker's settings library: the skybox image file.
namespace Eltador.EltadorSettings.Setting;

public class SkyboxFile() : SettingBase<string>("");
