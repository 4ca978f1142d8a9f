/*
 * Each property asks the converter for one GUI mode's label every time it is read, so the headers
 * always show the converter's current text.
 */
using Eltador.RendererHost.Commands;

namespace Eltador.RendererHost;

/// <summary>
/// Headers of the toolbar's mode overflow menu, one per mode tab, read by the toolbar markup.
/// </summary>
public static class FlyoutMenuTitles
{
    /// <summary>
    /// The general area tab shows the label of GuiMode.None.
    /// </summary>
    public static string ModeArea => GuiModeTextConverter.GetModeLabel(GuiMode.None);

    public static string ModeFed => GuiModeTextConverter.GetModeLabel(GuiMode.Collaboration);

    public static string ModeBim => GuiModeTextConverter.GetModeLabel(GuiMode.Bim);

    public static string ModeViewManagement => GuiModeTextConverter.GetModeLabel(GuiMode.ViewManagement);

    public static string ModeLightManagement => GuiModeTextConverter.GetModeLabel(GuiMode.LightManagement);

    public static string ModeAssetPlacement => GuiModeTextConverter.GetModeLabel(GuiMode.AssetLibrary);

    public static string ModeSiteContext => GuiModeTextConverter.GetModeLabel(GuiMode.SiteContext);

    public static string ModeVideoEditor => GuiModeTextConverter.GetModeLabel(GuiMode.VideoEditor);

    /// <summary>
    /// Property names need not match the mode: ModeImpact shows the BuildingPerformance label, as
    /// ModeFed does for Collaboration.
    /// </summary>
    public static string ModeImpact => GuiModeTextConverter.GetModeLabel(GuiMode.BuildingPerformance);
}
