// Stand-in for the maker's UI library: the document panel.
namespace Eltador.Views;

public class DocumentSelectWindow() : TextWindow("Documents")
{
    /// <summary>Runs before a document is chosen; false keeps the current one.</summary>
    public Func<Task<bool>> RendererAction { get; set; } = () => Task.FromResult(true);
}
