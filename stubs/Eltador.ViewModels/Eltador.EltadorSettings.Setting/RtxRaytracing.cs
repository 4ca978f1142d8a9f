// Stand-in for the maker's settings library: whether the renderer uses hardware ray tracing where
// the GPU supports it.
namespace Eltador.EltadorSettings.Setting;

public class RtxRaytracing() : SettingBase<bool>(true);
