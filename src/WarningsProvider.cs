/*
 * Holds one settable flag that tells whether the documents warning should be shown.
 */
using Eltador.ViewModels;

namespace Eltador.RendererHost
{
	public class WarningsProvider : IWarningsProvider
	{
		public bool ShowDocumentsWarning { get; set; }
	}
}
