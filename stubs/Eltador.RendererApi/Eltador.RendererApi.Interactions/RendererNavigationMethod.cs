// Stand-in for the renderer API: a way of navigating the renderer's camera that can be switched off.
namespace Eltador.RendererApi.Interactions;

public enum RendererNavigationMethod
{
    /// <summary>
    /// Navigating by clicking interactive scene items.
    /// </summary>
    Interactions,
}
