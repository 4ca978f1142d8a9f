// Stand-in for the maker's UI library: the light management panel.
using Avalonia.Controls;

namespace Eltador.Views.LightManagement;

public class LightManagementPanel : UserControl;
