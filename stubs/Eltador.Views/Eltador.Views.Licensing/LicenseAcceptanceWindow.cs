// Stand-in for the maker's UI library: the licence agreement, which the user accepts or declines.
using Autofac;
using Avalonia.Controls;
using Avalonia.Layout;
using Eltador.AvaloniaTheme;
using Eltador.License.Services;
using Eltador.ViewModels.Licensing;

namespace Eltador.Views.Licensing;

public class LicenseAcceptanceWindow : TextWindow
{
    public LicenseAcceptanceWindow() : base("Licence agreement")
    {
        AddLine("Accept the licence agreement to use Eltador.");
        var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right };
        foreach (var (text, accept) in new[] { ("Accept", true), ("Decline", false) })
        {
            var button = new Button { Content = text, Name = text + "Button" };
            button.Click += (_, _) =>
            {
                IsAccepted = accept;
                Close();
            };
            buttons.Children.Add(button);
        }

        Lines.Children.Add(buttons);
    }

    public bool IsAccepted { get; private set; }

    /// <summary>
    /// Returns once the licence is accepted, asking the user when it is not yet; declining throws
    /// InactiveLicenseException.
    /// </summary>
    public static async Task EnsureLicenseAcceptanceAsync(ILifetimeScope lifetimeScope)
    {
        var acceptance = lifetimeScope.Resolve<ILicenseAcceptanceProvider>();
        if (acceptance.IsLicenseAccepted)
        {
            return;
        }

        var window = new LicenseAcceptanceWindow();
        await window.ShowAsCadDialogAsync();
        if (!window.IsAccepted)
        {
            throw new InactiveLicenseException();
        }

        acceptance.AcceptLicense();
    }
}
