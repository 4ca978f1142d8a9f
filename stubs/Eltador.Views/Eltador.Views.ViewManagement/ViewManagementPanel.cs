// Stand-in for the maker's UI library: the view management panel.
namespace Eltador.Views.ViewManagement;

public class ViewManagementPanel() : TitledPanel("View management");
