/*
 * Builds, in code, the hover help for the panel's command buttons. Two presenter templates, one
 * per owner type, find the nearest ancestor Button or SplitButton, take its Command as their data
 * context and show that object through one shared data template. The data template stacks a framed
 * hotkey, a title row with an optional tag, and a wrapped description, each bound by property name
 * to the command object. Brushes come from theme resource lookups rather than fixed colours.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Chaos.Eris.Avalonia;

namespace Eltador.RendererHost;

public partial class ToolbarPanel : UserControl
{
    private const BrushKeys HotkeyBorderBrushKey = (BrushKeys)40;
    private const BrushKeys TagBackgroundBrushKey = (BrushKeys)63;
    private const BrushKeys TagForegroundBrushKey = (BrushKeys)65;

    private const TextRole HotkeyTextRole = (TextRole)9;
    private const TextRole TitleTextRole = (TextRole)5;
    private const TextRole ToolTipTextRole = (TextRole)8;

    /// <summary>
    /// Both arguments are ignored, so every command object gets the same layout and its bindings
    /// resolve against the inherited data context.
    /// </summary>
    private static readonly IDataTemplate CommandButtonTooltipTemplate =
        new FuncDataTemplate<object>((_, _) => BuildCommandButtonTooltip());

    /// <summary>
    /// This template and the one below differ only in the ancestor type that the Command binding
    /// searches for.
    /// </summary>
    private static readonly ITemplate<Control> ButtonTooltipTemplate =
        new FuncTemplate<Control>(() => BuildCommandTooltipPresenter(typeof(Button)));

    private static readonly ITemplate<Control> SplitButtonTooltipTemplate =
        new FuncTemplate<Control>(() => BuildCommandTooltipPresenter(typeof(SplitButton)));

    /// <summary>
    /// Each text is bound by name, so any command object exposing HotkeyName, Title, Tag and
    /// ToolTip fills these rows.
    /// </summary>
    private static Control BuildCommandButtonTooltip()
    {
        var hotkeyText = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        hotkeyText.Bind(TextBlock.TextProperty, new Binding("HotkeyName"));
        ErisTheme.SetTextRole(hotkeyText, HotkeyTextRole);

        var hotkeyBorder = new Border
        {
            Width = 24,
            Height = 24,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            HorizontalAlignment = HorizontalAlignment.Left,
            Child = hotkeyText,
        };
        // The frame is hidden when HotkeyName is null or empty, so commands without a hotkey show
        // no empty 24 by 24 box.
        hotkeyBorder.Bind(Visual.IsVisibleProperty, new Binding("HotkeyName") { Converter = StringConverters.IsNotNullOrEmpty });
        // The resource observable reapplies the brush whenever the resolved resource changes.
        hotkeyBorder.Bind(Border.BorderBrushProperty, hotkeyBorder.GetResourceObservable(HotkeyBorderBrushKey));

        var titleText = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
        };
        titleText.Bind(TextBlock.TextProperty, new Binding("Title"));
        ErisTheme.SetTextRole(titleText, TitleTextRole);

        var tagText = new TextBlock();
        tagText.Bind(TextBlock.TextProperty, new Binding("Tag"));
        ErisTheme.SetTextRole(tagText, TitleTextRole);
        tagText.Bind(TextBlock.ForegroundProperty, tagText.GetResourceObservable(TagForegroundBrushKey));

        var tagBorder = new Border
        {
            VerticalAlignment = VerticalAlignment.Center,
            CornerRadius = new CornerRadius(2),
            Padding = new Thickness(4),
            Child = tagText,
        };
        Grid.SetColumn(tagBorder, 1);
        // As with the hotkey, an empty or null Tag hides the whole highlighted box, leaving only
        // the title in the header row.
        tagBorder.Bind(Visual.IsVisibleProperty, new Binding("Tag") { Converter = StringConverters.IsNotNullOrEmpty });
        tagBorder.Bind(Border.BackgroundProperty, tagBorder.GetResourceObservable(TagBackgroundBrushKey));

        var headerPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 5,
        };
        headerPanel.Children.Add(titleText);
        headerPanel.Children.Add(tagBorder);

        var toolTipText = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
        };
        toolTipText.Bind(TextBlock.TextProperty, new Binding("ToolTip"));
        ErisTheme.SetTextRole(toolTipText, ToolTipTextRole);

        // The width cap makes the wrapping description break onto new lines instead of widening
        // the tooltip without limit.
        var root = new StackPanel
        {
            Spacing = 8,
            MaxWidth = 500,
        };
        root.Children.Add(hotkeyBorder);
        root.Children.Add(headerPanel);
        root.Children.Add(toolTipText);
        return root;
    }

    private static Control BuildCommandTooltipPresenter(Type ownerType)
    {
        var presenter = new ContentPresenter();
        // The data context becomes the Command of the nearest ancestor of the given type.
        presenter.Bind(StyledElement.DataContextProperty, new Binding("Command")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = ownerType },
        });
        // An empty binding passes that data context itself in as Content, which ContentTemplate
        // then turns into the layout.
        presenter.Bind(ContentPresenter.ContentProperty, new Binding());
        presenter.ContentTemplate = CommandButtonTooltipTemplate;
        return presenter;
    }
}
