// Stand-in for the CAD integration library: the document and view the renderer shows.
using System.ComponentModel;

namespace Eltador.Integration;

public interface IViewportContextProvider : INotifyPropertyChanged
{
    ViewportContext? Context { get; set; }

    /// <summary>Width over height of the renderer viewport.</summary>
    double AspectRatio { get; }
}
