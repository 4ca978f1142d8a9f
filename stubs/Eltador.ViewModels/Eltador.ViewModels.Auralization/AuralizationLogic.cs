// Stand-in for the maker's sound library. Room sound needs a headset and a sound renderer, which
// this machine lacks, so it is not supported; the flag is kept as set.
namespace Eltador.ViewModels.Auralization;

public class AuralizationLogic : ObservableObject, IAuralizationLogic
{
    private bool _isAuralizationEnabled;

    public bool IsAuralizationSupported => false;

    public bool IsAuralizationEnabled
    {
        get => _isAuralizationEnabled;
        set => SetProperty(ref _isAuralizationEnabled, value);
    }
}
