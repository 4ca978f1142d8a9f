using Eltador.AvaloniaTheme;
using Eltador.RendererHost.Commands;

namespace Eltador.RendererHost.Tests.Commands;

/// <summary>A command's failure fails the test instead of showing a message box.</summary>
internal sealed class FailingErrorHandler : IEltadorUiCommandErrorHandler
{
    public void HandleError(EltadorWindow owner, Exception exception) =>
        throw new Xunit.Sdk.XunitException($"The command failed: {exception}");
}
