// Stand-in for the CAD link library: the host's open documents, read at connection and followed
// through CAD's document events.
using System.Text.Json.Nodes;
using Eltador.Cad.Documents;

namespace Eltador.Cad.Remote;

internal sealed class RemoteDocuments(CadLink link) : ICadDocuments
{
    private readonly Dictionary<string, RemoteDocument> _documents = new();
    private RemoteDocument? _activeDocument;

    public event EventHandler<DocumentOpenedEventArgs>? DocumentOpened;
    public event EventHandler<DocumentClosedEventArgs>? DocumentClosed;
    public event EventHandler<DocumentAccessChangedEventArgs>? DocumentAccessChanged;
    public event EventHandler? DocumentRenamed;
    public event EventHandler<ActiveDocumentChangedEventArgs>? ActiveDocumentChanged;

    public ICadDocument? ActiveDocument => _activeDocument;

    public ICadDocument[] GetAllDocuments()
    {
        lock (_documents)
        {
            return [.. _documents.Values];
        }
    }

    public RemoteDocument? Find(string? id)
    {
        lock (_documents)
        {
            return id != null && _documents.TryGetValue(id, out var document) ? document : null;
        }
    }

    public async Task LoadAsync()
    {
        var answer = await link.CallAsync("Documents.GetAll");
        foreach (var node in answer?["documents"]?.AsArray() ?? [])
            Add(node!);
        _activeDocument = Find((string?)answer?["active"]);
    }

    /// <summary>CAD's document events; each carries the document(s) as CAD now has them.</summary>
    public JsonNode? Handle(string member, JsonObject args)
    {
        switch (member)
        {
            case "DocumentOpened":
                DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs(Add(args["document"]!)));
                break;
            case "DocumentClosed":
                var closed = Find((string?)args["document"]) ?? throw new InvalidOperationException("Unknown document.");
                lock (_documents)
                {
                    _documents.Remove(closed.Id);
                }

                DocumentClosed?.Invoke(this, new DocumentClosedEventArgs(closed));
                break;
            case "DocumentRenamed":
                Add(args["document"]!);
                DocumentRenamed?.Invoke(this, EventArgs.Empty);
                break;
            case "DocumentAccessChanged":
                var changed = args["documents"]!.AsArray().Select(node => (ICadDocument)Add(node!)).ToList();
                DocumentAccessChanged?.Invoke(this, new DocumentAccessChangedEventArgs(changed));
                break;
            case "ActiveDocumentChanged":
                _activeDocument = Find((string?)args["document"]);
                ActiveDocumentChanged?.Invoke(this, new ActiveDocumentChangedEventArgs(_activeDocument));
                break;
            default:
                throw new InvalidOperationException($"Unknown documents request '{member}'.");
        }

        return null;
    }

    private RemoteDocument Add(JsonNode node)
    {
        string id = (string)node["id"]!;
        RemoteDocument? document;
        lock (_documents)
        {
            if (!_documents.TryGetValue(id, out document))
                _documents[id] = document = new RemoteDocument(id);
        }

        document.Update(node);
        return document;
    }
}
