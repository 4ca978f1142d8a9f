// Stand-in for the maker's UI theme: the base of the program's windows.
using Avalonia.Controls;

namespace Eltador.AvaloniaTheme;

public class EltadorWindow : Window;
