// Stand-in for the maker's view-model library: the application modes the renderer window's mode
// tabs and menu stand for.
namespace Eltador.ViewModels.Renderer.RendererElements.Modes;

public static class RendererAppModeElement
{
    public const GuiMode ModeArea = GuiMode.None;
    public const GuiMode ModeFed = GuiMode.Collaboration;
    public const GuiMode ModeBim = GuiMode.Bim;
    public const GuiMode ModeViewManagement = GuiMode.ViewManagement;
    public const GuiMode ModeLightManagement = GuiMode.LightManagement;
    public const GuiMode ModeAssetPlacement = GuiMode.AssetLibrary;
    public const GuiMode ModeSiteContext = GuiMode.SiteContext;
    public const GuiMode ModeVideoEditor = GuiMode.VideoEditor;
    public const GuiMode ModeImpact = GuiMode.BuildingPerformance;
}
