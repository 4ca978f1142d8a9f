// Stand-in for the maker's web standalone service client: where a new package is to be uploaded.
namespace Eltador.WebStandalone.Dto;

public record UploadPackageTarget(Guid Id, string UploadUrl);
