// Stand-in for the CAD link library: CAD asks for a screenshot to store in its document.
namespace Eltador.Cad;

public class TakeScreenshotRequestEventArgs : AsyncEventArgs;
