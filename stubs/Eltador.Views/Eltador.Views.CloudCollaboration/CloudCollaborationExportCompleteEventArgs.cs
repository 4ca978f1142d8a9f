// Stand-in for the maker's UI library: how an upload from the cloud collaboration export ended.
namespace Eltador.Views.CloudCollaboration;

public class CloudCollaborationExportCompleteEventArgs(bool isUploadCompleted) : EventArgs
{
    public bool IsUploadCompleted { get; } = isUploadCompleted;
}
