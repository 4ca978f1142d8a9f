// Stand-in for the CAD integration library: the document and view the renderer shows, and the
// viewport's shape (the renderer window sets it; 16:9 until then).
namespace Eltador.Integration;

public class ViewportContextProvider : ObservableObject, IViewportContextProvider
{
    private ViewportContext? _context;
    private double _aspectRatio = 16.0 / 9.0;

    public ViewportContext? Context
    {
        get => _context;
        set => SetProperty(ref _context, value);
    }

    public double AspectRatio
    {
        get => _aspectRatio;
        set => SetProperty(ref _aspectRatio, value);
    }
}
