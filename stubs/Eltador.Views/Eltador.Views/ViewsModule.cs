// Stand-in for the maker's UI library: its registrations: its windows and controls, and the
// renderer's input handlers.
using Autofac;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using Eltador.Gui.WindowManagement;
using Eltador.Views.RendererInput;

namespace Eltador.Views;

public class ViewsModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterAssemblyTypes(ThisAssembly)
            .Where(t => typeof(Control).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericType && t.GetConstructors().Length > 0);
        builder.RegisterType<KeyInputHandler>().SingleInstance();
        builder.RegisterType<InputDeviceHandler>().SingleInstance();
        builder.RegisterType<WindowStateStore>().SingleInstance();
        builder.RegisterType<Licensing.ManualWindowLicense>().SingleInstance();
        builder.RegisterType<ProductPrompts.ProductPrompter>().SingleInstance();
        builder.RegisterType<UploadsMigration.UploadMigrationDialogs>().As<UploadsMigration.IUploadMigrationDialogs>();
        builder.RegisterType<AvaloniaTheme.WindowsInterop.ShellExecutor>();
        // The file pickers belong to the program's main window.
        builder.Register<Func<IStorageProvider>>(_ => () =>
            (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow?.StorageProvider
            ?? throw new InvalidOperationException("No main window to ask in."));
    }
}
