// Stand-in for the licence library: the feature set a licence grants.
namespace Eltador.License.Dto;

public enum LicenseFeatureSet
{
    None,
    Standard,
    Pro,
}
