using Avalonia;
using Avalonia.Controls;
using Eltador.AvaloniaTheme;

namespace Eltador.RendererHost;

/// <summary>
/// Marks the renderer window, so that services can tell it apart from the program's other windows,
/// and gives overlays the renderer area to place themselves over.
/// </summary>
public interface IRendererWindow
{
    EltadorWindow Window { get; }

    /// <summary>The panel the embedded renderer fills.</summary>
    Panel RendererPanel { get; }

    /// <summary>The renderer area in screen pixels.</summary>
    PixelRect RendererScreenGeometry { get; }
}
