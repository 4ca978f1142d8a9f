// Stand-in for the maker's material file library: texture files of exchangeable materials; nothing
// in the program calls it.
namespace Eltador.FileFormats.ExchangeableMaterials;

public class ExchangeableMaterialTextureFilesHelper;
