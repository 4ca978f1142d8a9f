// Stand-in for the renderer API: renderer console-variable names (the program passes nameof(member)).
namespace Eltador.RendererApi.EltadorAPI;

public enum SetRendererValue
{
    g_customOverlay,
    g_customOverlayAnchor,
    g_customOverlayTexture,
    g_safeFrame,
    r_bloomIntensity,
    r_captureOriginalRes,
    r_captureResolution,
    r_dlss,
    r_miniMap,
    r_screenshotApplyAlphaMask,
    r_screenshotLayered,
    r_screenshotLayeredIdJsonExport,
    r_screenshotVerasEdgeDetectionInput,
    r_skyBoxFromFile,
    r_skyboxFile,
    sp_fly,
    vr_capturePath,
    vr_hmd,
}
