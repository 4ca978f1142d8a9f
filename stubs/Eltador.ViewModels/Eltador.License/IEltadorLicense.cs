// Stand-in for the licence library: the selected licence and what it allows.
using Eltador.License.Dto;

namespace Eltador.License;

public interface IEltadorLicense
{
    event EventHandler? SelectedLicenseChanged;

    /// <summary>The licence in use; null when the user holds none (as here, by default).</summary>
    LicenseData? SelectedLicense => null;

    Task EnsureInitializedAsync();
    LicenseType Type();
    LicenseFeatureSet FeatureSet();
    LicenseError Error();
    bool IsPromo();
    bool CanBeUpgraded();
    bool IsExeExportAvailable();
    bool IsScreenshotAvailable();
    bool IsVideoAvailable();
    bool IsPanoramaAvailable();
    bool IsFeatureWebStandaloneAvailable();
    bool IsStartEltadorAvailable();
    bool IsVerasAvailable();
    bool IsAiEnhancerAvailable();
}
