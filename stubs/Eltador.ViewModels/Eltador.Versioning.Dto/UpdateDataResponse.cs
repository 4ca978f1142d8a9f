// Stand-in for the versioning service's client: an available update, what it brings and where to
// download it.
namespace Eltador.Versioning.Dto;

public class UpdateDataResponse
{
    public string? Version { get; set; }
    public bool IsImportant { get; set; }
    public Platform Platform { get; set; }
    public ReleaseKind Kind { get; set; }
    public string[] Notifications { get; set; } = [];
    public string DownloadUrl { get; set; } = "";
}
