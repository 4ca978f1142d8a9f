// Stand-in for the maker's cloud integration client: the limits of the account's AI services.
namespace Chaos.CloudIntegration.Adapter.Dto;

public class AiLimitsResponse
{
    public AiEnhancerLimitsResponse Enhancer { get; set; } = new();
}
