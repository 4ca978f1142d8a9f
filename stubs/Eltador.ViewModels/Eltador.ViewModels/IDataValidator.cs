// Stand-in for the maker's view-model library: reports a validation error to the UI.
namespace Eltador.ViewModels;

public interface IDataValidator
{
    void NotifyError(string message);
}
