/*
 * Supplies the renderer window caption. It is the custom caption when that setting is enabled,
 * otherwise text derived from the active document. BrandedCaption prefixes that derived text with
 * the product name. Both captions are recomputed on every read. Changes to either caption setting,
 * the active-document observer or a document rename raise notifications for both.
 */
using System.ComponentModel;
using Eltador.Cad.Documents;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Setting;
using Eltador.Renderer;
using Eltador.ViewModels.Renderer;

namespace Eltador.RendererHost.RendererState;

public class EltadorWindowCaptionManager : IEltadorWindowCaptionManager, INotifyPropertyChanged
{
	private readonly IRendererActiveDocumentObserver _rendererActiveDocumentObserver;
	private readonly ISettingsDataProvider _settingsDataProvider;

	public event PropertyChangedEventHandler? PropertyChanged;

	public EltadorWindowCaptionManager(ICadDocuments documents, IRendererActiveDocumentObserver rendererActiveDocumentObserver, ISettingsDataProvider settingsDataProvider)
	{
		_rendererActiveDocumentObserver = rendererActiveDocumentObserver;
		_settingsDataProvider = settingsDataProvider;
		// Handlers are attached to the setting objects of the settings data current at
		// construction and stay attached to those objects.
		_settingsDataProvider.CurrentSettingsData.GetSetting<Eltador.EltadorSettings.Setting.CustomWindowCaptionEnabled>().PropertyChanged += OnCaptionChangedEvent;
		_settingsDataProvider.CurrentSettingsData.GetSetting<Eltador.EltadorSettings.Setting.CustomWindowCaption>().PropertyChanged += OnCaptionChangedEvent;
		_rendererActiveDocumentObserver.PropertyChanged += OnCaptionChangedEvent;
		documents.DocumentRenamed += OnCaptionChangedEvent;
	}

	public string Caption
	{
		get
		{
			if (_settingsDataProvider.CurrentSettingsData.GetValue<Eltador.EltadorSettings.Setting.CustomWindowCaptionEnabled, bool>())
			{
				return _settingsDataProvider.CurrentSettingsData.GetValue<Eltador.EltadorSettings.Setting.CustomWindowCaption, string>();
			}
			return GetDefaultCaptionString();
		}
	}

	public string BrandedCaption
	{
		get
		{
			if (_settingsDataProvider.CurrentSettingsData.GetValue<Eltador.EltadorSettings.Setting.CustomWindowCaptionEnabled, bool>())
			{
				return _settingsDataProvider.CurrentSettingsData.GetValue<Eltador.EltadorSettings.Setting.CustomWindowCaption, string>();
			}
			// The default caption begins with a non-breaking space, so the branded form reads
			// "Eltador - name".
			return "Eltador" + GetDefaultCaptionString();
		}
	}

	/// <summary>
	/// Every source raises both notifications, whichever property actually changed. Readers then
	/// get fresh values, since nothing is cached.
	/// </summary>
	private void OnCaptionChangedEvent(object? sender, EventArgs e)
	{
		PropertyChangedEventHandler? propertyChanged = this.PropertyChanged;
		if (propertyChanged != null)
		{
			propertyChanged(this, new PropertyChangedEventArgs("Caption"));
			propertyChanged(this, new PropertyChangedEventArgs("BrandedCaption"));
		}
	}

	/// <summary>
	/// Returns an empty string when no document is active, so BrandedCaption is then just
	/// "Eltador".
	/// </summary>
	protected virtual string GetDefaultCaptionString()
	{
		if (_rendererActiveDocumentObserver.Source != null)
		{
			return "\u00A0- " + _rendererActiveDocumentObserver.Source.Name;
		}
		return string.Empty;
	}
}
