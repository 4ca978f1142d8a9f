// Stand-in for the maker's UI library: offers an available update: update, skip this version or
// remind later.
using Avalonia.Controls;
using Avalonia.Layout;
using Eltador.Versioning.Dto;

namespace Eltador.Views;

public class UpdateAvailableWindow : TextWindow
{
    public enum DialogResult
    {
        Later,
        Update,
        Skip,
    }

    public UpdateAvailableWindow(UpdateDataResponse updateData) : base("Update available")
    {
        AddLine($"Eltador {updateData.Version} is available.");
        foreach (var note in updateData.Notifications)
        {
            AddLine(note);
        }

        var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right };
        foreach (var result in Enum.GetValues<DialogResult>())
        {
            var button = new Button { Content = result.ToString() };
            button.Click += (_, _) =>
            {
                Result = result;
                Close();
            };
            buttons.Children.Add(button);
        }

        Lines.Children.Add(buttons);
    }

    public DialogResult Result { get; private set; } = DialogResult.Later;
}
