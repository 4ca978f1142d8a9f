// Stand-in for the maker's settings library: the horizon texture, or "[Skybox]" for the skybox file.
namespace Eltador.EltadorSettings.Setting;

public class HorizonSource() : SettingBase<string>("whiteGround");
