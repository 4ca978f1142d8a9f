// Stand-in for the maker's view-model library: warnings the windows show.
namespace Eltador.ViewModels;

public interface IWarningsProvider
{
    bool ShowDocumentsWarning { get; set; }
}
