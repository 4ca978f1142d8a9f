// Stand-in for the CAD link library: reads a JSON record the document keeps in its embedded data.
using System.Text.Json;
using Eltador.Cad.Documents;

namespace Eltador.Cad.EmbeddedData;

public static class EmbeddedJson
{
    /// <summary>The record under the key, read without waiting for pending stores; false when none or unreadable.</summary>
    public static bool TryRead<T>(ICadEmbeddedData embeddedData, ICadDocument document, string key, out T value)
    {
        try
        {
            var json = embeddedData.GetDataAsync(document, key).GetAwaiter().GetResult();
            value = json is null ? default! : JsonSerializer.Deserialize<T>(json)!;
            return value is not null;
        }
        catch (JsonException)
        {
            value = default!;
            return false;
        }
    }
}
