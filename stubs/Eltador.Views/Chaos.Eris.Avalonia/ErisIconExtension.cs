// Stand-in for the Chaos Eris UI library: markup extension giving the theme of one library icon,
// looked up as the resource "<key>Icon" and kept live as a dynamic resource binding.
using Avalonia.Markup.Xaml.MarkupExtensions;

namespace Chaos.Eris.Avalonia;

public class ErisIconExtension(IconKeys key)
{
    public IconKeys Key { get; } = key;

    public object ProvideValue(IServiceProvider? serviceProvider) => new DynamicResourceExtension($"{Key}Icon");
}
