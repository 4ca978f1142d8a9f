// Stand-in for the maker's UI library: the issues panel of the collaboration mode. It handles New,
// which the renderer window's "create issue" entry runs on it: the issue it is given, placed at
// its point, or else a new one without a point, joins the panel's issues.
using Eltador.AvaloniaTheme;
using Eltador.ViewModels.Collaboration;

namespace Eltador.Views.Collaboration;

public class CollaborationPanel : TitledPanel
{
    public CollaborationPanel() : base("Issues")
    {
        var newIssue = new CommandBinding { Command = ApplicationCommands.New };
        newIssue.Executed += (_, e) => Issues.Add(e.Parameter as CollaborationIssue ?? new CollaborationIssue(0, DateTime.Now, null, default, null));
        RoutedCommand.GetCommandBindings(this).Add(newIssue);
    }

    /// <summary>The issues created in this panel.</summary>
    public List<CollaborationIssue> Issues { get; } = [];
}
