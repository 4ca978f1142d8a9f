// Stand-in for the CAD link library: the renderings CAD keeps in a document.
using Eltador.Cad.Documents;

namespace Eltador.Cad;

public interface ICadStoredRenderings
{
    /// <summary>CAD asks for a screenshot of the renderer to store in the document.</summary>
    event EventHandler<TakeScreenshotRequestEventArgs>? TakeScreenshotRequested;

    /// <summary>Hands the image file to CAD, which stores it in the document under the view's name.</summary>
    Task StoreScreenshotAsync(ICadDocument document, string viewName, string filePath);
}
