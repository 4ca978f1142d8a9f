// Stand-in for the maker's UI library: the video editor's timeline.
namespace Eltador.Views.VideoRecording;

public class VideoTimelinePanel() : TitledPanel("Video timeline");
