/*
 * Reports a validation error by throwing Avalonia's DataValidationException with the message.
 */
using Avalonia.Data;
using Eltador.ViewModels;

namespace Eltador.RendererHost;

public class AvaloniaDataValidator : IDataValidator
{
    public void NotifyError(string message) => throw new DataValidationException(message);
}
