// Stand-in for the maker's UI library: the asset library panel of the renderer window.
using Avalonia.Controls;

namespace Eltador.Views.RendererAssetLibrary.Cosmos;

public class RendererCosmosAssetLibraryPanel : UserControl;
