// Stand-in for the maker's view-model library: a capture released a state it does not hold.
namespace Eltador.ViewModels.Renderer;

public class CaptureStateCouldNotReleaseException(string currentState)
    : InvalidOperationException($"The renderer is held by {currentState}.");
