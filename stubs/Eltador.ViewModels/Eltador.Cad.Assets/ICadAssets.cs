// Stand-in for the CAD link library: the host's asset library buttons.
namespace Eltador.Cad.Assets;

public interface ICadAssets
{
    event EventHandler<AsyncEventArgs>? OpenAssetLibraryRequested;
    event EventHandler<LinkAssetToFamilyEventArgs>? LinkAssetToFamilyRequested;
}
