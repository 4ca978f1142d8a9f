// Stand-in for the licence library. It holds no licence and the licence server refuses every
// request, so no licence is ever selected: nothing is available and the error is Unconnected.
using Eltador.License.Dto;

namespace Eltador.License;

public sealed class EltadorLicense : IEltadorLicense
{
    public event EventHandler? SelectedLicenseChanged;

    public Task EnsureInitializedAsync() => Task.CompletedTask;
    public LicenseType Type() => LicenseType.None;
    public LicenseFeatureSet FeatureSet() => LicenseFeatureSet.None;
    public LicenseError Error() => LicenseError.Unconnected;
    public bool IsPromo() => false;
    public bool CanBeUpgraded() => false;
    public bool IsExeExportAvailable() => false;
    public bool IsScreenshotAvailable() => false;
    public bool IsVideoAvailable() => false;
    public bool IsPanoramaAvailable() => false;
    public bool IsFeatureWebStandaloneAvailable() => false;
    public bool IsStartEltadorAvailable() => false;
    public bool IsVerasAvailable() => false;
    public bool IsAiEnhancerAvailable() => false;
}
