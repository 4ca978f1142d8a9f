// Stand-in for the maker's settings library: whether the renderer upscales with DLSS.
namespace Eltador.EltadorSettings.Setting;

public class UseDlss() : SettingBase<bool>(false);
