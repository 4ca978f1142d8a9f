// Stand-in for the maker's video library: the video path editor.
namespace Eltador.VideoRecording;

public interface IVideoEditor
{
    bool TryGetEnteredKeyframe(out VideoPathKeyframe keyframe);
    void LeaveEnteredKeyframe();
    void StopPreview();
    void SetVideoPathVisibility(bool visible);
}
