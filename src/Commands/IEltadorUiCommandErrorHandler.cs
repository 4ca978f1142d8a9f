/*
 * Takes an exception plus an owning EltadorWindow and returns nothing.
 */
using Eltador.AvaloniaTheme;

namespace Eltador.RendererHost.Commands;

public interface IEltadorUiCommandErrorHandler
{
	void HandleError(EltadorWindow owner, Exception exception);
}
