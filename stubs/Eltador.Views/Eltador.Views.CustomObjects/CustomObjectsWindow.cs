// Stand-in for the maker's UI library: the custom objects window.
namespace Eltador.Views.CustomObjects;

public class CustomObjectsWindow() : TextWindow("Custom objects");
