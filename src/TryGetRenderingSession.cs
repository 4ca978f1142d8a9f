using Eltador.Cad.RenderingSync;

namespace Eltador.RendererHost;

/// <summary>
/// Gets the CAD rendering session of the renderer window, or null while there is none.
/// </summary>
public delegate ICadRenderingSession? TryGetRenderingSession();
