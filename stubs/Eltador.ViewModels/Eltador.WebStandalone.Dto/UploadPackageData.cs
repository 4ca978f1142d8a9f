// Stand-in for the maker's web standalone service client: a zipped web standalone to upload.
namespace Eltador.WebStandalone.Dto;

public record UploadPackageData(byte[] Content, string ProjectName, string EltadorVersion);
