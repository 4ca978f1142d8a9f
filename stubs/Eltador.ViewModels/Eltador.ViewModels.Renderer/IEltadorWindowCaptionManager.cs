// Stand-in for the maker's view-model library: the renderer window's caption.
using System.ComponentModel;

namespace Eltador.ViewModels.Renderer;

public interface IEltadorWindowCaptionManager : INotifyPropertyChanged
{
    string Caption { get; }
    string BrandedCaption { get; }
}
