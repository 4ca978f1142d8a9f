// Stand-in for the maker's asset-editing library: keeps the renderer's user assets; the program
// only creates it with the renderer instance.
namespace Eltador.AssetEditing;

public class EltadorAssetManager;
