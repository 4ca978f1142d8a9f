// Stand-in for the CAD link library: data the program keeps inside a host document, by key.
using Eltador.Cad.Documents;

namespace Eltador.Cad.EmbeddedData;

public interface ICadEmbeddedData
{
    /// <summary>The text stored under the key in the document, or null.</summary>
    Task<string?> GetDataAsync(ICadDocument document, string key);
}
