// Stand-in for the renderer API: called on a renderer error; returns true when the error is handled (the renderer is then gone).
namespace Eltador.RendererApi.EltadorAPI;

public delegate bool EltadorCallbackProcRendererErrorExt(string? info, int errorCode);
