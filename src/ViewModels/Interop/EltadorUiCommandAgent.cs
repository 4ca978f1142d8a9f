using Eltador.RendererHost.Commands;

namespace Eltador.ViewModels.Interop;

/// <summary>
/// Presents a toolbar command to the toolbar's menu templates: its title, tag and tooltip.
/// </summary>
public class EltadorUiCommandAgent(IEltadorUiCommand command)
{
    public IEltadorUiCommand Command { get; } = command;

    public string Title => Command.Title;

    public string Tag => Command.Tag;

    public string ToolTip => Command.ToolTip;
}
