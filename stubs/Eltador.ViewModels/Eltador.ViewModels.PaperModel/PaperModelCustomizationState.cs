// Stand-in for the maker's paper-model library: whether paper-model styling is being edited;
// only one editing session at a time.
namespace Eltador.ViewModels.PaperModel;

public class PaperModelCustomizationState : ObservableObject
{
    private bool _isEnabled;

    public bool IsEnabled
    {
        get => _isEnabled;
        private set => SetProperty(ref _isEnabled, value);
    }

    public bool TryEnable()
    {
        if (IsEnabled)
        {
            return false;
        }

        IsEnabled = true;
        return true;
    }

    public bool TryDisable()
    {
        if (!IsEnabled)
        {
            return false;
        }

        IsEnabled = false;
        return true;
    }
}
