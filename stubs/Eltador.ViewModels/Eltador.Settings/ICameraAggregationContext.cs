// Stand-in for the maker's renderer-settings library: collects camera moves and sends them together.
namespace Eltador.Settings;

public interface ICameraAggregationContext : IDisposable
{
    Task<SetCameraResult> UpdateCameraAsync();
}
