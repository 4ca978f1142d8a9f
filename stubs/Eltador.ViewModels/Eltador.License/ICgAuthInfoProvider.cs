// Stand-in for the licence library: the Chaos licensing settings, null when none are installed.
namespace Eltador.License;

public interface ICgAuthInfoProvider
{
    CgAuthSettings? Settings { get; }
}
