// Stand-in for the maker's UI library: the issues panel of the collaboration mode.
namespace Eltador.Views.Collaboration;

public class CollaborationPanel() : TitledPanel("Issues");
