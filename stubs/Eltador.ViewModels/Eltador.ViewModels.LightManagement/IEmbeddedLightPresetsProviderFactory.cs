// Stand-in for the maker's light management: opens the light presets stored inside a document.
using Eltador.Cad.Documents;

namespace Eltador.ViewModels.LightManagement;

public interface IEmbeddedLightPresetsProviderFactory
{
    IEmbeddedLightPresetsProvider CreateForDocument(ICadDocument document);
}
