// Stand-in for the maker's view-model library: the renderer window's application modes. Alias
// names share one value.
namespace Eltador;

public enum GuiMode
{
    None,
    Default = None,
    /// <summary>No mode may be entered and keys are ignored; modes at or below it show no panels.</summary>
    Forbidden,
    RestrictedActions,
    Render,
    Rendering = Render,
    Vr,
    VR = Vr,
    DisplayOnlyMode,
    Walkthrough,
    Standard,
    StandardCapture,
    AssetEditor,
    AutoQa,
    AssetLibrary,
    Bim,
    BuildingPerformance,
    Collaboration,
    LightManagement,
    UserLight = LightManagement,
    PaperModelCustomization,
    SiteContext,
    SpecifyLocation,
    VideoEditor,
    ViewManagement,
    ExportWebStandalone,
    Impact,
    RealityCapture,
    ColorAndMaterialEditor,
    RoomBook,
    MeasurementSpectatorMode,
}
