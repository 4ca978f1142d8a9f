// Stand-in for the maker's UI library: the site context's contextual panel.
using Avalonia.Controls;

namespace Eltador.Views.SiteContext;

public class SiteContextContextualPanel : UserControl;
