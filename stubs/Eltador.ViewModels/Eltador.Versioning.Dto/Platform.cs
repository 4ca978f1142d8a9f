// Stand-in for the versioning service's client: the platform an update is built for.
namespace Eltador.Versioning.Dto;

public enum Platform
{
    Windows,
    MacOS,
}
