// Stand-in for the licence library: the host and program versions it reports to the licence server.
namespace Eltador.License;

public interface IVersionProvider
{
    string HostName { get; }
    string EltadorVersion { get; }
}
