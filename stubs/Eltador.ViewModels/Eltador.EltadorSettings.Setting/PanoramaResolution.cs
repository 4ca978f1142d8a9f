// Stand-in for the maker's settings library: the panorama size.
namespace Eltador.EltadorSettings.Setting;

public class PanoramaResolution() : SettingBase<BasicTypes.PanoramaResolution>(BasicTypes.PanoramaResolution.Medium);
