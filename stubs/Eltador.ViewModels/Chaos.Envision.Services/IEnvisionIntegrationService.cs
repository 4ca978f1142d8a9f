// Stand-in for the companion live-link program's integration library: whether the program is
// installed on this machine.
namespace Chaos.Envision.Services;

public interface IEnvisionIntegrationService
{
    bool IsEnvisionInstalled();
}
