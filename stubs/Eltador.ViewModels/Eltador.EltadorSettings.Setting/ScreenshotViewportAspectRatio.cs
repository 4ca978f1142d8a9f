// Stand-in for the maker's settings library: whether screenshots keep the viewport's aspect ratio.
namespace Eltador.EltadorSettings.Setting;

public class ScreenshotViewportAspectRatio() : SettingBase<bool>(false);
