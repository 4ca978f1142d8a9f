// Stand-in for the maker's view-model library: switches the renderer to a host view.
using System.ComponentModel;
using Eltador.Cad.Views;
using Eltador.Settings;

namespace Eltador.ViewModels.ViewManagement;

public interface IViewExportManager : INotifyPropertyChanged
{
    bool IsExportInProgress { get; }
    bool IsCameraUpdateInProgress { get; }

    Task ExportViewAsync(ICadView view);
    Task<SetCameraResult> ExportViewAsyncAndAwaitCameraTransitionAsync(ICadView view);
}
