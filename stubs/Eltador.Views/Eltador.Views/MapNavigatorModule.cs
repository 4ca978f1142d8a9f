// Stand-in for the maker's map navigator (site location picker): its registrations; the program
// resolves none of its types.
using Autofac;

namespace Eltador.Views;

public class MapNavigatorModule : Module;
