// Stand-in for the CAD link library: the host's custom objects (objects saved as documents of their own).
using Eltador.Cad.Documents;

namespace Eltador.Cad.CustomObjects;

public interface ICadCustomObjects
{
    event EventHandler<AsyncEventArgs>? OpenCustomObjectsDialogRequested;
    event EventHandler<SaveNativeObjectAsExternalDocumentRequestEventArgs>? SaveNativeObjectAsExternalDocumentRequested;

    /// <summary>CAD saves the object as a document of its own at the path.</summary>
    Task SaveNativeObjectAsExternalDocumentAsync(ICadDocument document, string nativeObjectId, string filePath);
}
