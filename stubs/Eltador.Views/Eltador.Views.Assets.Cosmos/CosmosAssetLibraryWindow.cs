// Stand-in for the maker's UI library: the asset library window.
namespace Eltador.Views.Assets.Cosmos;

public class CosmosAssetLibraryWindow() : TextWindow("Asset library")
{
    /// <summary>Brings the window forward for CAD's asset library command.</summary>
    public void ActivateForCadCommand() => ShowAndActivate();
}
