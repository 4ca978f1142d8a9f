// Stand-in for the maker's view-model library: another capture holds the renderer.
namespace Eltador.ViewModels.Renderer;

public class CaptureStateCouldNotOccupyException(string currentState)
    : InvalidOperationException($"The renderer is busy with {currentState}.");
