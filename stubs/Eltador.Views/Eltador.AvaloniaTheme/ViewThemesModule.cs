// Stand-in for the maker's UI theme: its registrations; the program resolves none of its types.
using Autofac;

namespace Eltador.AvaloniaTheme;

public class ViewThemesModule : Module;
