// Stand-in for the renderer API: called when the embedded renderer closes, with its return code.
namespace Eltador.RendererApi.EltadorAPI;

public delegate void EltadorCallbackOnCloseExt(nint userInfo, int returnCode);
