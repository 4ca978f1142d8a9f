// Stand-in for the maker's view-model library: the renderer window's application modes.
namespace Eltador;

public enum GuiMode
{
    None,
    /// <summary>No mode may be entered and keys are ignored; modes at or below it show no panels.</summary>
    Forbidden,
    RestrictedActions,
    Rendering,
    Vr,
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
