// Stand-in for the maker's settings library: the camera projection.
namespace Eltador.EltadorSettings.Setting;

public class ProjectionMode() : SettingBase<ProjectionModes>(ProjectionModes.Perspective);
