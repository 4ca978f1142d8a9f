namespace Eltador.RendererHost;

/// <summary>
/// Marks the renderer window, so that services can tell it apart from the program's other windows.
/// </summary>
public interface IRendererWindow;
