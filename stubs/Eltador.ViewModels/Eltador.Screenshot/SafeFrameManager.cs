// Stand-in for the maker's screenshot library: shows or hides the renderer's safe frame, the
// outline of what a capture at the screenshot resolution will contain.
using Eltador.RendererApi;
using Eltador.Settings;

namespace Eltador.Screenshot;

public class SafeFrameManager(IEltadorInstance eltadorInstance, IRendererSettings rendererSettings) : ObservableObject
{
    private bool _isSafeFrameActive;

    public bool IsSafeFrameActive
    {
        get => _isSafeFrameActive;
        private set => SetProperty(ref _isSafeFrameActive, value);
    }

    public void ShowSafeFrame() => SetSafeFrame(true);

    public void HideSafeFrame() => SetSafeFrame(false);

    private void SetSafeFrame(bool isActive)
    {
        rendererSettings.Set(eltadorInstance, nameof(RendererApi.EltadorAPI.SetRendererValue.g_safeFrame), isActive);
        IsSafeFrameActive = isActive;
    }
}
