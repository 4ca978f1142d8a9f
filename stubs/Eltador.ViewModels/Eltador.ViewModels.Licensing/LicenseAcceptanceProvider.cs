// Stand-in for the maker's licence view models: the user's acceptance of the licence agreement,
// kept as a file in the user's local data folder.
namespace Eltador.ViewModels.Licensing;

public class LicenseAcceptanceProvider(IApplicationDirectories applicationDirectories) : ILicenseAcceptanceProvider
{
    private string AcceptanceFile => Path.Combine(applicationDirectories.LocalUserData, "LicenseAccepted");

    public bool IsLicenseAccepted => File.Exists(AcceptanceFile);

    public void AcceptLicense()
    {
        Directory.CreateDirectory(applicationDirectories.LocalUserData);
        File.WriteAllText(AcceptanceFile, DateTime.UtcNow.ToString("O"));
    }
}
