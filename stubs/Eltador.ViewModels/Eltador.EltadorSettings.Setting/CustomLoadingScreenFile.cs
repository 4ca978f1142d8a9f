// Stand-in for the maker's settings library: the loading-screen image of an exported standalone.
namespace Eltador.EltadorSettings.Setting;

public class CustomLoadingScreenFile() : SettingBase<string>("");
