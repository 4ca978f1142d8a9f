using Autofac;
using Eltador.FeatureFlags;
using Eltador.License;
using Eltador.RendererHost.Commands;

namespace Eltador.RendererHost.Tests.Commands;

/// <summary>
/// The commands' state as RendererHostModule registers it (CommandState as ICommandState), for the
/// tests' containers. Until CommandState is in the build this is an always-enabled state.
/// </summary>
internal static class CommandRegistrations
{
    public static void Register(ContainerBuilder builder)
    {
        builder.Register<Func<IEltadorUiCommand, ICommandState>>(_ => _ => new EnabledState());
    }

    private sealed class EnabledState : ICommandState
    {
        public bool IsEnabled => true;
        public string? ToolTip => null;
        public event EventHandler? CommandStateChanged { add { } remove { } }
        public ICommandState RequiresFeature(Func<IFeatureFlagProvider, IFeature> featureSelector) => this;
        public ICommandState RequiresRenderer(bool requiresRenderer = true) => this;
        public ICommandState RequiresLicense(Func<ILicenseLogic, bool> check, string? featureName = null) => this;
        public ICommandState RequiresApiCaptureState(bool requiresApiCaptureState = true) => this;
        public ICommandState RequiresRendererDocument(bool requiresDocument = true, bool accessible = false) => this;
        public ICommandState IsLockedInGuiModes(params GuiMode[] guiModes) => this;
        public ICommandState IsLockedInVR(bool isLockedInVR = true) => this;
        public ICommandState IsLockedWhileEditingSiteContext(bool isLockedWhileEditingSiteContext = true) => this;
        public ICommandState IsLockedInArtisticMode(bool isLockedInArtisticMode = true) => this;
        public ICommandState IsLockedDuringWorldUpdate(bool isLockedDuringWorldUpdate = true) => this;
        public ICommandState IsLockedDuringUploadsMigration(bool isLockedDuringUploadsMigration = true) => this;
        public ICommandState IsLockedWhenChaosGenAiIsDisabled(bool isLockedWhenChaosGenAiDisabled = true) => this;
        public void VerifyCanExecute() { }
        public bool VerifyLicense(bool throwException) => true;
    }
}
