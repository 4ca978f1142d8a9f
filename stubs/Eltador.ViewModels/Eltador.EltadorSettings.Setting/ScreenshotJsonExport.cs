// Stand-in for the maker's settings library: whether layered screenshots write the object-id JSON.
namespace Eltador.EltadorSettings.Setting;

public class ScreenshotJsonExport() : SettingBase<bool>(false);
