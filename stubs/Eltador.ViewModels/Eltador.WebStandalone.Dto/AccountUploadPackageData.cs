// Stand-in for the maker's web standalone service client: what the account records of an uploaded package.
namespace Eltador.WebStandalone.Dto;

public class AccountUploadPackageData
{
    public string? ProjectName { get; set; }
    public string? EltadorVersion { get; set; }
    public string? Title { get; set; }
}
