// Stand-in for the maker's renderer library: the document the renderer shows.
using System.ComponentModel;
using Eltador.Cad.Documents;

namespace Eltador.Renderer;

public interface IRendererActiveDocumentObserver : INotifyPropertyChanged
{
    ICadDocument? Source { get; }
    bool? IsSourceAccessible { get; }
}
