using Eltador.AvaloniaTheme;

namespace Eltador.RendererHost;

/// <summary>
/// The toast overlay over the renderer window; a GUI mode change closes it.
/// </summary>
public class RendererToastOverlayWindow(IRendererWindow rendererWindow) : ToastOverlayWindow((EltadorWindow)rendererWindow);
