// Stand-in for the maker's renderer library: a command that hands its run on to another, with
// the title, tag and help text the toolbar's overflow menu shows.
using System.Windows.Input;

namespace Eltador.RendererLib;

public interface IDelegatingCommand : ICommand
{
    string Title { get; }
    string Tag { get; }
    string ToolTip { get; }
}
