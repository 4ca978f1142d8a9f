// Stand-in for the maker's video library: the video path editor. It has no keyframes of its own;
// it shows and hides the path and stops the preview in the renderer.
using Eltador.Settings;

namespace Eltador.VideoRecording;

public class VideoEditor(IRendererSettings rendererSettings, RendererApi.IEltadorInstance eltadorInstance) : IVideoEditor
{
    private VideoPathKeyframe? _enteredKeyframe;

    public bool TryGetEnteredKeyframe(out VideoPathKeyframe keyframe)
    {
        keyframe = _enteredKeyframe!;
        return keyframe is not null;
    }

    public void LeaveEnteredKeyframe() => _enteredKeyframe = null;

    public void StopPreview() => rendererSettings.Set(eltadorInstance, "vp_preview", false);

    public void SetVideoPathVisibility(bool visible) => rendererSettings.Set(eltadorInstance, "vp_visible", visible);
}
