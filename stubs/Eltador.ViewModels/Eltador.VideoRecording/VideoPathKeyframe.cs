// Stand-in for the maker's video library: one keyframe of the video path.
namespace Eltador.VideoRecording;

public class VideoPathKeyframe
{
    public float? FocalDistance { get; set; }

    /// <summary>In radians.</summary>
    public float? FieldOfView { get; set; }
}
