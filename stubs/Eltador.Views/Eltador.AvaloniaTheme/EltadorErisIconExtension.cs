// Stand-in for the maker's UI theme: markup extension giving the icon theme of one product icon,
// looked up as the resource "<key>Icon" and kept live as a dynamic resource binding.
using Avalonia.Markup.Xaml.MarkupExtensions;

namespace Eltador.AvaloniaTheme;

public class EltadorErisIconExtension(EltadorIconKeys key)
{
    public EltadorIconKeys Key { get; } = key;

    public object ProvideValue(IServiceProvider? serviceProvider) => new DynamicResourceExtension($"{Key}Icon");
}
