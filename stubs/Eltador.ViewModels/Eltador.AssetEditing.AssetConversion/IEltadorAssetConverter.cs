// Stand-in for the maker's asset-editing library: converts user assets for the renderer; nothing in
// the program calls it.
namespace Eltador.AssetEditing.AssetConversion;

public interface IEltadorAssetConverter;
