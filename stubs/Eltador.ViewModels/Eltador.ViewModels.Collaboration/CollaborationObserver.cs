// Stand-in for the maker's collaboration view models: counts how collaboration issues are created.
namespace Eltador.ViewModels.Collaboration;

public static class CollaborationObserver
{
    private static int _issuesCreatedViaContextMenu;

    public static int IssuesCreatedViaContextMenu => _issuesCreatedViaContextMenu;

    /// <summary><paramref name="previousMode"/> is the mode active before collaboration was entered.</summary>
    public static void OnIssueCreatedViaContextMenu(GuiMode previousMode) => Interlocked.Increment(ref _issuesCreatedViaContextMenu);
}
