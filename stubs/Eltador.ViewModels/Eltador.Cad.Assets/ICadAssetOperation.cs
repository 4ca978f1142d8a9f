// Stand-in for the CAD link library: one change the renderer asks CAD to make to its assets
// (sent to CAD as the operation's public properties).
namespace Eltador.Cad.Assets;

public interface ICadAssetOperation;
