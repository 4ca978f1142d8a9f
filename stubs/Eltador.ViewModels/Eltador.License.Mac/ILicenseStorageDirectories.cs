// Stand-in for the licence library: where licence files are kept on macOS.
namespace Eltador.License.Mac;

public interface ILicenseStorageDirectories
{
    string MachineDirectory { get; }
    string UserDirectory { get; }
}
