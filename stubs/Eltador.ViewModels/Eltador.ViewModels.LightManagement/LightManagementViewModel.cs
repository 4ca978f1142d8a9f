// Stand-in for the maker's view-model library: the light management panel's view model.
namespace Eltador.ViewModels.LightManagement;

public class LightManagementViewModel;
