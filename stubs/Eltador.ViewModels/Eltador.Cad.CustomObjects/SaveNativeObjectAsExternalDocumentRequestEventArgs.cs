// Stand-in for the CAD link library: CAD asks where to save one of its objects as a document.
using Eltador.Cad.Documents;

namespace Eltador.Cad.CustomObjects;

public class SaveNativeObjectAsExternalDocumentRequestEventArgs(ICadDocument document, string nativeObjectId, string nameHint)
    : AsyncEventArgs
{
    public ICadDocument Document { get; } = document;
    public string NativeObjectId { get; } = nativeObjectId;

    /// <summary>The object's name, as the suggested file name.</summary>
    public string NameHint { get; } = nameHint;
}
