// Stand-in for the versioning service's client: an available update, what it brings and where to
// download it.
namespace Eltador.Versioning.Dto;

public class UpdateDataResponse
{
    public ReleaseKind Kind { get; set; }
    public string[] Notifications { get; set; } = [];
    public string DownloadUrl { get; set; } = "";
}
