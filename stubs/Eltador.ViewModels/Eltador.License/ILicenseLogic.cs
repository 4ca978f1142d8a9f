// Stand-in for the licence library: the features the selected licence allows, for the UI.
using System.ComponentModel;

namespace Eltador.License;

public interface ILicenseLogic : INotifyPropertyChanged
{
    bool IsFeatureExeExportAvailable { get; }
    bool IsFeatureScreenshotAvailable { get; }
    bool IsBuyEltadorButtonVisible { get; }
    bool IsFeatureVideoAvailable { get; }
    bool IsFeaturePanoramaAvailable { get; }
    bool IsFeatureWebStandaloneAvailable { get; }
    bool IsFeatureStartEltadorAvailable { get; }
    bool IsTrial { get; }
    bool IsFeatureVerasAvailable { get; }
    bool IsFeatureAiEnhancerAvailable { get; }
}
