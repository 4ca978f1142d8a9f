// Stand-in for the Chaos Eris UI library: keys of the theme's brushes, looked up as resources.
namespace Chaos.Eris.Avalonia;

public enum BrushKeys
{
    TextPrimary,
    TextSecondary,
}
