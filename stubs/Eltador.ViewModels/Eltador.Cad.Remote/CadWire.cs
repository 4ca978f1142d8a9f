// Stand-in for the CAD link library: how the link writes documents, views, cameras and suns as JSON.
using System.Text.Json;
using System.Text.Json.Nodes;
using Eltador.Cad.Documents;
using Eltador.Cad.Views;

namespace Eltador.Cad.Remote;

public static class CadWire
{
    /// <summary>camelCase names; the vector types' public fields included.</summary>
    public static JsonSerializerOptions Options { get; } = new(JsonSerializerDefaults.Web) { IncludeFields = true };

    public static JsonNode? ToNode(object? value) => value is null ? null : JsonSerializer.SerializeToNode(value, value.GetType(), Options);

    public static T? FromNode<T>(JsonNode? node) => node is null ? default : node.Deserialize<T>(Options);

    /// <summary>A camera with an orthoWindow is an orthogonal camera.</summary>
    public static Camera ReadCamera(JsonNode? node) =>
        (node?["orthoWindow"] is null ? FromNode<Camera>(node) : FromNode<OrthogonalCamera>(node))
        ?? throw new InvalidDataException("CAD sent no camera.");

    public static string DocumentId(ICadDocument document) => document is RemoteDocument remote ? remote.Id : document.Name;

    public static JsonObject ViewArgs(ICadView view) => new() { ["document"] = DocumentId(view.Document), ["view"] = view.Name };
}
