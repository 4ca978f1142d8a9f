// Stand-in for the Chaos Eris UI library: the typographic roles a text can take.
namespace Chaos.Eris.Avalonia;

public enum TextRole
{
    Body,
    Caption,
}
