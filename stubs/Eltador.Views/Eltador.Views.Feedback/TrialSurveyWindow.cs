// Stand-in for the maker's UI library: the trial survey, a plain window with its question and a
// Close button.
using Avalonia.Controls;
using Avalonia.Layout;
using Eltador.AvaloniaTheme;

namespace Eltador.Views.Feedback;

public class TrialSurveyWindow : DialogWindow
{
    public TrialSurveyWindow()
    {
        Title = "Trial survey";
        var close = new Button { Content = "Close", HorizontalAlignment = HorizontalAlignment.Right };
        close.Click += (_, _) => Close();
        Content = new StackPanel
        {
            Margin = new(16),
            Spacing = 12,
            Children = { new TextBlock { Text = "How is your trial going? Tell us what you think." }, close },
        };
    }

    /// <summary>Set once the survey was shown in this run of the program.</summary>
    public static bool ShownDuringThisSession { get; set; }
}
