namespace Eltador.RendererHost.Model;

/// <summary>
/// The toolbar's shared command members, imported statically by the toolbar; the toolbar version
/// in the build needs none of them yet.
/// </summary>
public static class ToolbarPanelCommands;
