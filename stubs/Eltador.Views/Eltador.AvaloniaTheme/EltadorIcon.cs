// Stand-in for the maker's UI theme: an icon control drawn by its control theme (plain here).
using Avalonia.Controls.Primitives;

namespace Eltador.AvaloniaTheme;

public class EltadorIcon : TemplatedControl;
