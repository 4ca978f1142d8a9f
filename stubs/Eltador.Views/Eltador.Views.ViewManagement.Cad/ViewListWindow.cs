// Stand-in for the maker's UI library (one host on Windows): the host's view list.
namespace Eltador.Views.ViewManagement.Cad;

public class ViewListWindow() : TextWindow("Views")
{
    /// <summary>Runs before a view is chosen; false keeps the current one.</summary>
    public Func<Task<bool>> RendererAction { get; set; } = () => Task.FromResult(true);
}
