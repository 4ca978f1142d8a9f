// Stand-in for the maker's UI theme: a tab strip item with a hotkey; its tooltip shows the title,
// the hotkey and the help text.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;

namespace Eltador.AvaloniaTheme;

public class HotkeyTabStripItem : TabStripItem
{
    public static readonly StyledProperty<string?> HotkeyProperty =
        AvaloniaProperty.Register<HotkeyTabStripItem, string?>(nameof(Hotkey));

    public static readonly StyledProperty<string?> HotkeyTitleProperty =
        AvaloniaProperty.Register<HotkeyTabStripItem, string?>(nameof(HotkeyTitle));

    public static readonly StyledProperty<string?> LocalizableHotkeyTitleProperty =
        AvaloniaProperty.Register<HotkeyTabStripItem, string?>(nameof(LocalizableHotkeyTitle));

    public static readonly StyledProperty<string?> ToolTipProperty =
        AvaloniaProperty.Register<HotkeyTabStripItem, string?>(nameof(ToolTip));

    protected override Type StyleKeyOverride => typeof(TabStripItem);

    public string? Hotkey
    {
        get => GetValue(HotkeyProperty);
        set => SetValue(HotkeyProperty, value);
    }

    public string? HotkeyTitle
    {
        get => GetValue(HotkeyTitleProperty);
        set => SetValue(HotkeyTitleProperty, value);
    }

    public string? LocalizableHotkeyTitle
    {
        get => GetValue(LocalizableHotkeyTitleProperty);
        set => SetValue(LocalizableHotkeyTitleProperty, value);
    }

    public string? ToolTip
    {
        get => GetValue(ToolTipProperty);
        set => SetValue(ToolTipProperty, value);
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);
        if (change.Property == HotkeyProperty || change.Property == HotkeyTitleProperty
            || change.Property == LocalizableHotkeyTitleProperty || change.Property == ToolTipProperty)
        {
            var title = HotkeyTitle ?? LocalizableHotkeyTitle;
            var header = string.IsNullOrEmpty(Hotkey) ? title : $"{title} ({Hotkey})";
            var lines = new[] { header, ToolTip }.Where(s => !string.IsNullOrEmpty(s));
            SetValue(Avalonia.Controls.ToolTip.TipProperty, string.Join(Environment.NewLine, lines));
        }
    }
}
