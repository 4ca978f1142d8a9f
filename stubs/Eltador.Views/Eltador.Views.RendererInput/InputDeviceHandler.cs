// Stand-in for the maker's UI library: game controllers and 3D mice for the renderer's navigation;
// this machine has none, so the program only creates it with the renderer instance.
namespace Eltador.Views.RendererInput;

public class InputDeviceHandler;
