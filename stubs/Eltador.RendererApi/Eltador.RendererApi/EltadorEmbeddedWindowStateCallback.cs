// Stand-in for the renderer API: called when the embedded renderer window's focus or minimized state changes.
namespace Eltador.RendererApi;

public delegate void EltadorEmbeddedWindowStateCallback(nint userInfo, bool value);
