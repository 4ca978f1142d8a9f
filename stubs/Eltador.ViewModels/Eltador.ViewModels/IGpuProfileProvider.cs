// Stand-in for the maker's view-model library: the machine's GPUs and what they support.
namespace Eltador.ViewModels;

public interface IGpuProfileProvider
{
    Task<IGpuProfile[]> GetGpuProfilesAsync();
    Task<IGpuProfile> GetPrimaryGpuProfileAsync();
    Task<bool> GetDlssSupportAsync(IGpuProfile gpu);
    Task<bool> GetPrimaryGpuDlssSupportAsync();
}
