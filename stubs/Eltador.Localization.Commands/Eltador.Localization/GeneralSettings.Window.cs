// Stand-in for the maker's localization: general settings texts (English).
namespace Eltador.Localization;

public static partial class GeneralSettings
{
    public static string Rendering_RayTracedSunShadowsError_Title => "Not enough video memory";
    public static string Rendering_RayTracedSunShadowsError_Body => "Ray-traced sun shadows were turned off because the graphics card ran out of memory.";
    public static string Rendering_RayTracedArtificialLightsError_Body => "Ray-traced artificial lights were turned off because the graphics card ran out of memory.";
    public static string Rendering_RayTracedSunShadowsError_Body_Link => "Performance and memory considerations";
}
