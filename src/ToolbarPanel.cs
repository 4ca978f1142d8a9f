/*
 * Supplies the toolbar's button visuals as static templates shared by every instance of this
 * partial control. One template lays out a drop-down button as a narrow strip with a small chevron
 * centred in it. The others each build a fresh icon for screenshot, video, panorama, batch render
 * and export. Every icon takes its look from ApplyIconTheme, which accepts either result the icon
 * markup extension can yield.
 */
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Styling;
using Autofac;
using Chaos.Eris.Avalonia;
using Eltador.AvaloniaTheme;
using Eltador.ViewModels;
using Eltador.Views;

namespace Eltador.RendererHost;

public partial class ToolbarPanel : UserControl
{
    private static readonly FuncControlTemplate DropDownButtonTemplate = new((_, scope) =>
    {
        var icon = new ErisIcon
        {
            Name = "ButtonIcon",
            Width = 12,
            Height = 12
        };
        // Registering the icon under its own Name lets the templated control find it in the
        // template's name scope.
        scope.Register("ButtonIcon", icon);
        ApplyIconTheme(icon, new ErisIconExtension(IconKeys.ChevronDown).ProvideValue(null!));
        // The chevron follows the templated button's foreground, and the strip behind it follows
        // its background, so the button's styles and states recolour both.
        icon.Bind(TemplatedControl.ForegroundProperty, new TemplateBinding(TemplatedControl.ForegroundProperty));

        var border = new Border
        {
            Width = 28,
            Padding = new Thickness(0, 2, 0, 2),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            Child = icon
        };
        border.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
        return border;
    });

    /// <summary>
    /// A FuncTemplate runs its lambda again on each Build call, so every button gets its own icon
    /// control instead of sharing one, since a control can have only one parent.
    /// </summary>
    private static readonly FuncTemplate<Control> ScreenshotIconTemplate = new(() => CreateIcon(EltadorIconKeys.Screenshot));

    private static readonly FuncTemplate<Control> VideoIconTemplate = new(() => CreateIcon(EltadorIconKeys.Video));

    private static readonly FuncTemplate<Control> PanoramaIconTemplate = new(() => CreateIcon(EltadorIconKeys.Panorama));

    private static readonly FuncTemplate<Control> BatchRenderIconTemplate = new(() => CreateIcon(EltadorIconKeys.BatchRender));

    private static readonly FuncTemplate<Control> ExportIconTemplate = new(() => CreateIcon(EltadorIconKeys.Export));

    private static Control CreateIcon(EltadorIconKeys key)
    {
        var icon = new ErisIcon();
        ApplyIconTheme(icon, new EltadorErisIconExtension(key).ProvideValue(null!));
        return icon;
    }

    private static void ApplyIconTheme(ErisIcon icon, object theme)
    {
        // A binding keeps the theme live. Any other value is set at Template priority, so a local
        // value still overrides it. A value that is not a ControlTheme is stored as null.
        if (theme is IBinding binding)
            icon.Bind(ThemeProperty, binding);
        else
            icon.SetValue(ThemeProperty, theme as ControlTheme, BindingPriority.Template);
    }
}
