// Stand-in for the licence library: how the Chaos licensing service is set up.
namespace Eltador.License;

public record CgAuthSettings(bool IsCloudLicensing);
