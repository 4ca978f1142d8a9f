// Stand-in for the maker's view-model library: something with unsaved changes to ask about.
namespace Eltador.ViewModels;

public interface IPromptSave
{
    bool SavePromptRequired { get; }

    Task<DialogResult> PromptForUnsavedChangesAsync(bool cancellable);
}
