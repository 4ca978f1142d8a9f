// Stand-in for the maker's cloud integration client: asks the service for the AI limits.
using Chaos.CloudIntegration.Adapter.Dto;

namespace Chaos.CloudIntegration.Adapter.Client;

public interface IAiLimitsApiClient
{
    Task<AiLimitsResponse> GetLimitsAsync();
}
