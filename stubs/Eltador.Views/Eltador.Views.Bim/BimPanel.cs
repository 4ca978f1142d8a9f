// Stand-in for the maker's UI library: the model information panel.
using Avalonia.Controls;

namespace Eltador.Views.Bim;

public class BimPanel : UserControl;
