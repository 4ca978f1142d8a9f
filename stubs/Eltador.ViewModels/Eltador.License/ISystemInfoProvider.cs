// Stand-in for the licence library: the machine and user names a licence is bound to.
namespace Eltador.License;

public interface ISystemInfoProvider
{
    string MachineName { get; }
    string UserName { get; }
}
