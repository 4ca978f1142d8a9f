// Stand-in for the maker's settings library: whether layered screenshots write the edge layer.
namespace Eltador.EltadorSettings.Setting;

public class ScreenshotEdgeDetection() : SettingBase<bool>(false);
