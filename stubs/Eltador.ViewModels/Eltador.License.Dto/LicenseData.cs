// Stand-in for the licence library: a licence the user holds.
namespace Eltador.License.Dto;

public class LicenseData
{
    public string? LicenseId { get; set; }
    public LicenseStatus LicenseStatus { get; set; } = new();
}
