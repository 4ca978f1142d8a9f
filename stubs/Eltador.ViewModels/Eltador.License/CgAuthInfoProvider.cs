// Stand-in for the licence library: no Chaos licensing is installed, so there are no settings.
namespace Eltador.License;

public class CgAuthInfoProvider : ICgAuthInfoProvider
{
    public CgAuthSettings? Settings => null;
}
