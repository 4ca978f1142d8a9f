// Stand-in for the maker's UI library: the asset library's contextual panel.
using Avalonia.Controls;

namespace Eltador.Views.RendererList;

public class AssetLibraryContextualPanel : UserControl;
