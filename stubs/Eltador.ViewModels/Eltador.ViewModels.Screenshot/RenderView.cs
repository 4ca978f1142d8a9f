// Stand-in for the maker's view-model library: one view of a batch, where it goes and the settings it renders with.
using Eltador.Cad.Views;
using Eltador.EltadorSettings;

namespace Eltador.ViewModels.Screenshot;

public class RenderView(ICadView view, string targetPattern, SettingsData? settings, Guid? lightPresetId)
{
    public ICadView View { get; } = view;
    public SettingsData? Settings { get; } = settings;
    public Guid? LightPresetId { get; } = lightPresetId;
    public string TargetFilename { get; set; } = RenderImageFileHelper.GetFileName(view.Name, targetPattern);
}
