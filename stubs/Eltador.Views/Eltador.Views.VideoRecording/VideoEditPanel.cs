// Stand-in for the maker's UI library: the video editor's side panel.
namespace Eltador.Views.VideoRecording;

public class VideoEditPanel() : TitledPanel("Video editor");
