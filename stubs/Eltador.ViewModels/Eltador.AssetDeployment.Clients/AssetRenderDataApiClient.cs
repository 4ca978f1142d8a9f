// Stand-in for the asset service's render-data client; nothing in the program calls it.
namespace Eltador.AssetDeployment.Clients;

public class AssetRenderDataApiClient : IAssetRenderDataApiClient;
