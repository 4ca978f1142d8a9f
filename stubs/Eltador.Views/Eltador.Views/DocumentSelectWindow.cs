// Stand-in for the maker's UI library: the document panel. Lists the CAD's documents; choosing one
// runs RendererAction and, when it agrees, has CAD export that document into the open rendering
// session; the export is handed to the export monitor, whose errors the renderer window shows.
using Autofac.Core;
using Avalonia.Controls;
using Eltador.Cad.Documents;
using Eltador.Cad.RenderingSync;
using Eltador.ViewModels.Renderer;

namespace Eltador.Views;

public class DocumentSelectWindow : TextWindow
{
    private readonly Func<ICadRenderingSession> _renderingSession;
    private readonly IDocumentExportMonitor _exportMonitor;

    public DocumentSelectWindow(ICadDocuments documents, Func<ICadRenderingSession> renderingSession, IDocumentExportMonitor exportMonitor) : base("Documents")
    {
        _renderingSession = renderingSession;
        _exportMonitor = exportMonitor;
        foreach (var document in documents.GetAllDocuments())
        {
            var button = new Button { Content = document.Name, IsEnabled = document.IsAccessible };
            button.Click += async (_, _) => await ChooseAsync(document);
            Lines.Children.Add(button);
        }
    }

    /// <summary>Runs before a document is chosen; false keeps the current one.</summary>
    public Func<Task<bool>> RendererAction { get; set; } = () => Task.FromResult(true);

    private async Task ChooseAsync(ICadDocument document)
    {
        if (!await RendererAction())
        {
            return;
        }

        ICadRenderingSession? session;
        try
        {
            session = _renderingSession();
        }
        catch (DependencyResolutionException exception) when (exception.InnerException is InvalidOperationException)
        {
            // No renderer is open (the program's session registration throws), so there is no
            // session to export the document into.
            session = null;
        }

        if (session is not null)
        {
            _exportMonitor.RegisterDocumentExport(document, session.ExportDocumentAsync(document));
        }

        Close();
    }
}
