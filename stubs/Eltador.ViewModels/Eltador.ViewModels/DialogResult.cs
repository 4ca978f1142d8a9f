// Stand-in for the maker's view-model library: how a dialog was closed.
namespace Eltador.ViewModels;

public enum DialogResult
{
    None,
    Ok,
    Yes,
    No,
    Cancel,
    Close,
    Continue,
    Fail,
    Exit,
}
