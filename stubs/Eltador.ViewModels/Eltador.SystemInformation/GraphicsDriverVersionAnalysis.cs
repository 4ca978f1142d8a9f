// Stand-in for the maker's system-information library: the adapters a driver check looks at.
using Eltador.License;

namespace Eltador.SystemInformation;

public class GraphicsDriverVersionAnalysis(List<VideoProcessorDesc> videoProcessors)
{
    public IReadOnlyList<VideoProcessorDesc> VideoProcessors { get; } = videoProcessors;
}
