/*
 * Licence logic for the renderer tests that turns every feature check on, hides the buy button,
 * and counts as a trial only when IsTrial is set in an object initializer.
 */
using Eltador.License;

namespace Eltador.RendererHost.Tests;

/// <summary>The tests' own licence logic, which allows everything.</summary>
internal sealed class AllowingLicenseLogic : ObservableObject, ILicenseLogic
{
    public bool IsFeatureExeExportAvailable => true;
    public bool IsFeatureScreenshotAvailable => true;
    public bool IsBuyEltadorButtonVisible => false;
    public bool IsFeatureVideoAvailable => true;
    public bool IsFeaturePanoramaAvailable => true;
    public bool IsFeatureWebStandaloneAvailable => true;
    public bool IsFeatureStartEltadorAvailable => true;
    public bool IsTrial { get; init; }
    public bool IsFeatureVerasAvailable => true;
    public bool IsFeatureAiEnhancerAvailable => true;
}
