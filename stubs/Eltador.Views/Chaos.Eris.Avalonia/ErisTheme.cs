// Stand-in for the Chaos Eris UI library: the TextRole attached property, which sizes a text block
// for its role (a caption smaller, a title larger and bold).
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace Chaos.Eris.Avalonia;

public static class ErisTheme
{
    public static readonly AttachedProperty<TextRole> TextRoleProperty =
        AvaloniaProperty.RegisterAttached<TextBlock, TextRole>("TextRole", typeof(ErisTheme));

    static ErisTheme()
    {
        TextRoleProperty.Changed.AddClassHandler<TextBlock>((text, e) => ApplyTextRole(text, (TextRole)e.NewValue!));
    }

    public static TextRole GetTextRole(TextBlock element) => element.GetValue(TextRoleProperty);

    public static void SetTextRole(TextBlock element, TextRole value) => element.SetValue(TextRoleProperty, value);

    private static void ApplyTextRole(TextBlock text, TextRole role)
    {
        text.FontSize = role switch
        {
            TextRole.Caption => 11,
            TextRole.Body => 13,
            _ => 14,
        };
        text.FontWeight = role is TextRole.Body or TextRole.Caption ? FontWeight.Normal : FontWeight.Bold;
    }
}
