// Stand-in for the maker's system-information library: the platform query behind the descriptions.
namespace Eltador.SystemInformation;

public interface ISystemInformationProvider
{
    OperatingSystemInformation GetOperatingSystemInformation();
    IEnumerable<ProcessorInformation> GetProcessors();
    IEnumerable<VideoControllerInformation> GetVideoControllers();
}
