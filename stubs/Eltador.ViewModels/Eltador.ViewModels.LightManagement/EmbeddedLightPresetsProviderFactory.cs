// Stand-in for the maker's light management: the light presets a document keeps in its embedded
// data, by id.
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;

namespace Eltador.ViewModels.LightManagement;

public class EmbeddedLightPresetsProviderFactory(ICadEmbeddedData embeddedData) : IEmbeddedLightPresetsProviderFactory
{
    public IEmbeddedLightPresetsProvider CreateForDocument(ICadDocument document) => new Provider(embeddedData, document);

    private sealed class Provider(ICadEmbeddedData embeddedData, ICadDocument document) : IEmbeddedLightPresetsProvider
    {
        public bool TryGetPayload(Guid id, out EmbeddedLightPreset preset)
        {
            preset = null!;
            if (EmbeddedJson.TryRead(embeddedData, document, "Eltador.LightPresets", out Dictionary<Guid, LightPreset> presets)
                && presets.TryGetValue(id, out var payload))
            {
                preset = new EmbeddedLightPreset(payload);
            }

            return preset is not null;
        }
    }
}
