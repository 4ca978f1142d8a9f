// Stand-in for the licence library: whether a licence can be used.
namespace Eltador.License.Dto;

public class LicenseStatus
{
    public LicenseError Error { get; set; }
}
