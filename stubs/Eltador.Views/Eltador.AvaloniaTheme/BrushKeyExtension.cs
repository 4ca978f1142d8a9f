// Stand-in for the maker's UI theme: markup extension giving the resource key of a named theme
// brush ("<name>Brush").
namespace Eltador.AvaloniaTheme;

public class BrushKeyExtension(string name)
{
    public string Name { get; } = name;

    public object ProvideValue(IServiceProvider? serviceProvider) => $"{Name}Brush";
}
