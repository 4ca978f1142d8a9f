// Stand-in for the maker's licence view models: whether the user accepted the licence agreement.
namespace Eltador.ViewModels.Licensing;

public interface ILicenseAcceptanceProvider
{
    bool IsLicenseAccepted { get; }

    void AcceptLicense();
}
