// Stand-in for the CAD link library: CAD asks for the view list panel.
namespace Eltador.Cad.Views;

public class OpenViewPanelRequestedEventArgs : AsyncEventArgs;
