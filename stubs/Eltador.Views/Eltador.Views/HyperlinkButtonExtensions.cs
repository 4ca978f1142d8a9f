// Stand-in for the maker's UI library: hyperlink buttons that open their link through the shell.
using Avalonia.Controls;
using Eltador.AvaloniaTheme.WindowsInterop;

namespace Eltador.Views;

public static class HyperlinkButtonExtensions
{
    /// <summary>
    /// Clicking opens NavigateUri through <paramref name="shellExecutor"/> instead of Avalonia's
    /// launcher; <paramref name="onNavigating"/> runs first when given.
    /// </summary>
    public static void InstallHyperlinkButtonUriNavigation(this HyperlinkButton button, Action<Uri>? onNavigating, ShellExecutor shellExecutor)
    {
        var uri = button.NavigateUri;
        button.NavigateUri = null;
        button.Click += (_, _) =>
        {
            if (uri != null)
            {
                onNavigating?.Invoke(uri);
                shellExecutor.Execute(uri.ToString());
            }
        };
    }
}
