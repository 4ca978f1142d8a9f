// Stand-in for the maker's cloud integration client: the image sizes the AI enhancer accepts, in
// pixels of the longer and the shorter side.
namespace Chaos.CloudIntegration.Adapter.Dto;

public class AiEnhancerLimitsResponse
{
    public int MaxImageResolution { get; set; }

    public int MinImageResolution { get; set; }
}
