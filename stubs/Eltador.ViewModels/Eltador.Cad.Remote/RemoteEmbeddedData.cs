// Stand-in for the CAD link library: the program's data inside host documents, asked of CAD.
using System.Text.Json.Nodes;
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;

namespace Eltador.Cad.Remote;

internal sealed class RemoteEmbeddedData(CadLink link) : ICadEmbeddedData
{
    public async Task<string?> GetDataAsync(ICadDocument document, string key) =>
        (string?)await link.CallAsync("EmbeddedData.GetData", new JsonObject { ["document"] = CadWire.DocumentId(document), ["key"] = key }).ConfigureAwait(false);
}
