namespace Eltador.RendererHost.ClickTracking;

/// <summary>
/// Registered with the click-tracking services; no part of the program asks it for an action.
/// </summary>
public sealed class StartupActionCreator;
