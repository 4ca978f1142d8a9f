// Stand-in for the maker's collaboration view models: an issue placed in the scene.
using GlmSharp;

namespace Eltador.ViewModels.Collaboration;

public class CollaborationIssue(int id, DateTime created, string? title, Guid viewId, string? description)
{
    public int Id { get; } = id;
    public DateTime Created { get; } = created;
    public string? Title { get; } = title;
    public Guid ViewId { get; } = viewId;
    public string? Description { get; } = description;
    public vec3 Position { get; set; }
}
