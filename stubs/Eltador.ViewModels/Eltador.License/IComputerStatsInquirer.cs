// Stand-in for the licence library: machine, CPU and GPU descriptions.
namespace Eltador.License;

public interface IComputerStatsInquirer
{
    List<VideoProcessorDesc> GetVideoProcessorInfo();
    List<CpuDesc> GetCpuInfo();
    MachineDesc GetMachineInfo();
}
