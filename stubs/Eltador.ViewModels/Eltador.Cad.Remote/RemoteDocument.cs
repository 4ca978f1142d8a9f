// Stand-in for the CAD link library: the program's copy of one host document, kept up to date by CAD.
using System.Text.Json.Nodes;
using Eltador.Cad.Documents;

namespace Eltador.Cad.Remote;

internal sealed class RemoteDocument(string id) : ICadDocument
{
    public string Id { get; } = id;
    public string Name { get; private set; } = string.Empty;
    public bool IsAccessible { get; private set; }
    public bool SupportsEmbeddedData { get; private set; }

    /// <summary>From CAD's <c>{"id","name","isAccessible","supportsEmbeddedData"}</c>.</summary>
    public void Update(JsonNode node)
    {
        Name = (string?)node["name"] ?? Name;
        IsAccessible = (bool?)node["isAccessible"] ?? true;
        SupportsEmbeddedData = (bool?)node["supportsEmbeddedData"] ?? false;
    }
}
