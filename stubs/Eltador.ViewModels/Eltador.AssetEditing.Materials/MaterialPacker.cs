// Stand-in for the maker's asset-editing library: packs materials with their textures; nothing in
// the program calls it.
namespace Eltador.AssetEditing.Materials;

public class MaterialPacker;
