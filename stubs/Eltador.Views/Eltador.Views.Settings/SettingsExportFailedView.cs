// Stand-in for the maker's UI library: lists the settings whose files an export cannot find.
using Avalonia.Controls;

namespace Eltador.Views.Settings;

public class SettingsExportFailedView : UserControl
{
    private readonly StackPanel _list = new() { Spacing = 4 };

    public SettingsExportFailedView()
    {
        Content = _list;
    }

    public List<ExportSettingsError> ErrorsList
    {
        set
        {
            _list.Children.Clear();
            foreach (var error in value)
            {
                _list.Children.Add(new TextBlock { Text = $"{error.Setting}: {error.FilePath}" });
            }
        }
    }
}
