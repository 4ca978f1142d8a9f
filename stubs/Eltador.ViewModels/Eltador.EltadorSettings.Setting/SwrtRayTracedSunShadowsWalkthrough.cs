// Stand-in for the maker's settings library: ray-traced sun shadows while walking through.
namespace Eltador.EltadorSettings.Setting;

public class SwrtRayTracedSunShadowsWalkthrough() : SettingBase<bool>(DefaultSwrtRayTracedSunShadowsWalkthrough)
{
    /// <summary>The value a new setting starts at; the program sets it from the primary GPU.</summary>
    public static bool DefaultSwrtRayTracedSunShadowsWalkthrough { get; set; } = true;
}
