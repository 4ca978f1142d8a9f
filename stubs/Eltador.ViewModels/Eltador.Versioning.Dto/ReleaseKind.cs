// Stand-in for the versioning service's client: whether an update is a release or a preview.
namespace Eltador.Versioning.Dto;

public enum ReleaseKind
{
    Release,
    Preview,
}
