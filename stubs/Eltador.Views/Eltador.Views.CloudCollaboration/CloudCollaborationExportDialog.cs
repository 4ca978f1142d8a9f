// Stand-in for the maker's UI library: the cloud collaboration export dialog. It shows the file it
// is given; Upload copies the file to ai/uploads/ in the local cloud folder and reports the end.
using Avalonia.Controls;
using Avalonia.Layout;
using Eltador.AvaloniaTheme;
using Eltador.Endpoints;

namespace Eltador.Views.CloudCollaboration;

public class CloudCollaborationExportDialog : EltadorWindow
{
    private readonly LocalCloudFolder _cloudFolder;
    private readonly TextBlock _file = new();
    private readonly Button _upload = new() { Content = "Upload", IsEnabled = false };
    private string? _input;

    public CloudCollaborationExportDialog()
        : this(new LocalCloudFolder())
    {
    }

    public CloudCollaborationExportDialog(LocalCloudFolder cloudFolder)
    {
        _cloudFolder = cloudFolder;
        Title = "AI Enhancer";
        SizeToContent = SizeToContent.WidthAndHeight;
        _upload.Click += async (_, _) => await UploadAsync();
        Content = new StackPanel
        {
            Margin = new(16),
            Spacing = 12,
            Children = { _file, new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Children = { _upload } } },
        };
    }

    public event EventHandler<CloudCollaborationExportCompleteEventArgs>? UploadFinished;

    /// <summary>Clears the file the dialog was given.</summary>
    public Task RefreshAsync()
    {
        _input = null;
        _file.Text = string.Empty;
        _upload.IsEnabled = false;
        return Task.CompletedTask;
    }

    public Task SetInputAsync(string file)
    {
        _input = file;
        _file.Text = Path.GetFileName(file);
        _upload.IsEnabled = true;
        return Task.CompletedTask;
    }

    private async Task UploadAsync()
    {
        var completed = false;
        if (_input is { } file && File.Exists(file))
        {
            await using var source = File.OpenRead(file);
            await using var target = File.Create(Path.Combine(_cloudFolder.GetFolder("ai", "uploads"), Path.GetFileName(file)));
            await source.CopyToAsync(target);
            completed = true;
        }

        UploadFinished?.Invoke(this, new CloudCollaborationExportCompleteEventArgs(completed));
    }
}
