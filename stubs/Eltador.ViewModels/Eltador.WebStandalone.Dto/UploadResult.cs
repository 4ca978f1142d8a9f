// Stand-in for the maker's web standalone service client: an uploaded package and where it is shown.
namespace Eltador.WebStandalone.Dto;

public record UploadResult(Guid Id, Uri Location);
