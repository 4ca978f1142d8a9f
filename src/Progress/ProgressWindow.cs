/*
 * The window of RendererProgressOverlay: the title, subtitle and bar of the IProgressInfo that is
 * its DataContext, with a cancel button while the task can be cancelled.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Eltador.Progress;
using Eltador.Views;

namespace Eltador.RendererHost.Progress;

public class ProgressWindow : FloatingOverlayWindow
{
    public ProgressWindow()
    {
        Width = 360;
        // The width is fixed and the height follows the content, so the window resizes as the
        // cancel button shows or hides.
        SizeToContent = SizeToContent.Height;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        var cancel = new Button { Content = "Cancel", HorizontalAlignment = HorizontalAlignment.Right };
        // None of these bindings has a Source, so they resolve against the window's DataContext;
        // setting a new DataContext in ShowProgress moves them all to the new task at once.
        cancel.Bind(IsVisibleProperty, new Binding(nameof(IProgressInfo.CanCancel)));
        // If the DataContext is not an IProgressInfo, the click does nothing.
        cancel.Click += (_, _) => (DataContext as IProgressInfo)?.Cancel();
        // The 0 to 100 range treats Value as a percentage; for example, a Value of 42 fills 42% of
        // the bar.
        var bar = new ProgressBar { Minimum = 0, Maximum = 100 };
        bar.Bind(ProgressBar.ValueProperty, new Binding(nameof(IProgressInfo.Value)));
        bar.Bind(ProgressBar.IsIndeterminateProperty, new Binding(nameof(IProgressInfo.IsIndeterminate)));
        var title = new TextBlock { FontWeight = Avalonia.Media.FontWeight.Bold };
        title.Bind(TextBlock.TextProperty, new Binding(nameof(IProgressInfo.Title)));
        var subtitle = new TextBlock();
        subtitle.Bind(TextBlock.TextProperty, new Binding(nameof(IProgressInfo.Subtitle)));
        Content = new StackPanel { Margin = new(16), Spacing = 8, Children = { title, subtitle, bar, cancel } };
    }
}
