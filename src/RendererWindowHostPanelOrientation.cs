/*
 * The four sides, one of which CreatePanels pairs with each returned panel.
 */
namespace Eltador.RendererHost;

public enum RendererWindowHostPanelOrientation
{
	Top,
	Left,
	Bottom,
	Right,
}
