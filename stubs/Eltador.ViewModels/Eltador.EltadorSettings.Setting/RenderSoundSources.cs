// Stand-in for the maker's settings library: whether the renderer shows the sound sources.
namespace Eltador.EltadorSettings.Setting;

public class RenderSoundSources() : SettingBase<bool>(false);
