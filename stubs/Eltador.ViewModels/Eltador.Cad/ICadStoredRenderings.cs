// Stand-in for the CAD link library: the renderings CAD keeps in a document.
using Eltador.Cad.Documents;

namespace Eltador.Cad;

public interface ICadStoredRenderings
{
    /// <summary>Hands the image file to CAD, which stores it in the document under the view's name.</summary>
    Task StoreScreenshotAsync(ICadDocument document, string viewName, string filePath);
}
