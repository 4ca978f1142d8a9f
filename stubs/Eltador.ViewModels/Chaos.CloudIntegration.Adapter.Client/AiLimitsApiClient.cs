// Stand-in for the maker's cloud integration client: reads the AI limits from ai/limits.json in
// the local cloud folder; a missing file is written with the service's usual limits first.
using Chaos.CloudIntegration.Adapter.Dto;
using Eltador.Endpoints;

namespace Chaos.CloudIntegration.Adapter.Client;

public class AiLimitsApiClient(LocalCloudFolder? cloudFolder = null) : IAiLimitsApiClient
{
    private readonly LocalCloudFolder _folder = cloudFolder ?? new LocalCloudFolder();

    public Task<AiLimitsResponse> GetLimitsAsync()
    {
        var file = Path.Combine(_folder.GetFolder("ai"), "limits.json");
        if (!File.Exists(file))
            LocalCloudFolder.Write(file, new AiLimitsResponse { Enhancer = new() { MaxImageResolution = 4096, MinImageResolution = 256 } });

        return Task.FromResult(LocalCloudFolder.Read<AiLimitsResponse>(file));
    }
}
