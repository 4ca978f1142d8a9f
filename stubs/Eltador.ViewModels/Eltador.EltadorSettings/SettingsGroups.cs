// Stand-in for the maker's settings library: the groups settings are applied in. Visual, General
// and Collaboration don't overlap; Visual_Camera is the camera part of Visual.
using Eltador.EltadorSettings.Setting;

namespace Eltador.EltadorSettings;

public static class SettingsGroups
{
    public static ISet<Type> Visual { get; } = new HashSet<Type>
    {
        typeof(ProjectionMode), typeof(Setting.FieldOfView), typeof(DofStrength), typeof(DofFocalPoint), typeof(DofAutoFocus),
        typeof(ArtisticMode), typeof(Setting.StereoMode), typeof(BloomIntensity), typeof(CustomUiOverlayFile),
        typeof(CustomUiOverlayAnchor), typeof(HorizonSource), typeof(SkyboxFile), typeof(RenderQuality),
    };

    public static ISet<Type> General { get; } = new HashSet<Type>
    {
        typeof(ScreenshotAutoFolder), typeof(ScreenshotDefaultExtension), typeof(Setting.ScreenshotResolution),
        typeof(ScreenshotResolutionX), typeof(ScreenshotResolutionY), typeof(ScreenshotViewportAspectRatio), typeof(UseDlss),
        typeof(ApplyAlphaChannelDuringImageExport), typeof(CustomWindowCaptionEnabled), typeof(CustomWindowCaption),
        typeof(Auralization),
    };

    public static ISet<Type> Collaboration { get; } = new HashSet<Type>
    {
        typeof(DisplayRevitFilters), typeof(ExportViewGeometryWithinSameProject),
    };

    public static ISet<Type> Visual_Camera { get; } = new HashSet<Type>
    {
        typeof(ProjectionMode), typeof(Setting.FieldOfView), typeof(DofStrength), typeof(DofFocalPoint), typeof(DofAutoFocus),
    };
}
