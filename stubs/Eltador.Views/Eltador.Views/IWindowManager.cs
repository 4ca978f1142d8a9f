// Stand-in for the maker's UI library: shows one kind of window.
namespace Eltador.Views;

public interface IWindowManager<T>
{
    bool IsOpen { get; }
}
