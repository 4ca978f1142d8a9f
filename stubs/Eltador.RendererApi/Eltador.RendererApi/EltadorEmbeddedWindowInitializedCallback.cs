// Stand-in for the renderer API: called once the embedded renderer has (or has not) initialized.
namespace Eltador.RendererApi;

public delegate void EltadorEmbeddedWindowInitializedCallback(nint userInfo, EltadorResult result);
