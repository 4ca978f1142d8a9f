// Stand-in for the maker's UI library: its registrations: its windows and controls, and the
// renderer's input handlers.
using Autofac;
using Avalonia.Controls;
using Eltador.Gui.WindowManagement;
using Eltador.Views.RendererInput;

namespace Eltador.Views;

public class ViewsModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterAssemblyTypes(ThisAssembly)
            .Where(t => typeof(Control).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericType);
        builder.RegisterType<KeyInputHandler>().SingleInstance();
        builder.RegisterType<InputDeviceHandler>().SingleInstance();
        builder.RegisterType<WindowStateStore>().SingleInstance();
    }
}
