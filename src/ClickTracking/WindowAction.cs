/*
 * Kinds of window lifecycle events, with fixed values zero to three.
 */
namespace Eltador.RendererHost.ClickTracking;

public enum WindowAction
{
	Open = 0,
	Activate = 1,
	Deactivate = 2,
	Close = 3
}
