// Stand-in for the maker's UI library: the first-steps window shown after the first start.
namespace Eltador.Views;

public class FirstStepsWindow() : TextWindow("First steps");
