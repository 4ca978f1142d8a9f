/*
 * A fluent contract for when a command may run. Each Requires or IsLocked method adds a condition
 * and returns an ICommandState so calls can be chained. IsEnabled, ToolTip and CommandStateChanged
 * expose the current outcome.
 */
using Eltador.FeatureFlags;
using Eltador.License;
using Eltador.ViewModels;

namespace Eltador.RendererHost.Commands;

public interface ICommandState
{
	bool IsEnabled { get; }
	string? ToolTip { get; }

	event EventHandler? CommandStateChanged;

	/// <summary>
	/// The selector picks one feature from the provider instead of taking a feature directly.
	/// </summary>
	ICommandState RequiresFeature(System.Func<IFeatureFlagProvider, IFeature> featureSelector);
	ICommandState RequiresRenderer(bool requiresRenderer = true);
	ICommandState RequiresLicense(System.Func<ILicenseLogic, bool> check, string? featureName = null);
	ICommandState RequiresApiCaptureState(bool requiresApiCaptureState = true);
	ICommandState RequiresRendererDocument(bool requiresDocument = true, bool accessible = false);
	/// <summary>
	/// This takes any number of modes, including none, through params.
	/// </summary>
	ICommandState IsLockedInGuiModes(params GuiMode[] guiModes);
	ICommandState IsLockedInVR(bool isLockedInVR = true);
	ICommandState IsLockedWhileEditingSiteContext(bool isLockedWhileEditingSiteContext = true);
	ICommandState IsLockedInArtisticMode(bool isLockedInArtisticMode = true);
	ICommandState IsLockedDuringWorldUpdate(bool isLockedDuringWorldUpdate = true);
	ICommandState IsLockedDuringUploadsMigration(bool isLockedDuringUploadsMigration = true);
	ICommandState IsLockedWhenChaosGenAiIsDisabled(bool isLockedWhenChaosGenAiDisabled = true);
	void VerifyCanExecute();
	bool VerifyLicense(bool throwException);
}
