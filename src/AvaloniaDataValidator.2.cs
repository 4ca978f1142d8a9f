using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Platform;
using Eltador.ViewModels;

namespace Eltador.RendererHost;

public class AvaloniaDataValidator : IDataValidator
{
    /// <summary>
    /// Throwing is the intended way to report an error. Avalonia's binding system catches
    /// DataValidationException and shows it as a validation error.
    /// </summary>
    public void NotifyError(string message)
    {
        // Defer exception throwing in Avalonia until bindings update the target. This allows us to update inline or
        // inside other bindings without throwing. See DataValidators.TryUpdateSource.
        throw new DataValidationException(message);
    }
}
