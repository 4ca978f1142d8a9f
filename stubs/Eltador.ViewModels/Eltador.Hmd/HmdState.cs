// Stand-in for the maker's headset library. This machine has no headset; the headset command turns
// the (simulated) headset view on and off.
namespace Eltador.Hmd;

public class HmdState : ObservableObject, IHmdState
{
    private bool _isEnabled;

    public bool IsEnabled
    {
        get => _isEnabled;
        set => SetProperty(ref _isEnabled, value);
    }
}
