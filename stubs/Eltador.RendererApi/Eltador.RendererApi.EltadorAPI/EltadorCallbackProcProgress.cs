// Stand-in for the renderer API: capture progress, a fraction from 0 to 1.
namespace Eltador.RendererApi.EltadorAPI;

public delegate void EltadorCallbackProcProgress(float progress);
