// Stand-in for the maker's UI library: the material library window.
namespace Eltador.Views.MaterialLibrary;

public class MaterialLibraryWindow() : TextWindow("Material library");
