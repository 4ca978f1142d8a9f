// Stand-in for the licence library: identifies this machine.
namespace Eltador.License;

public interface IFingerprintProvider
{
    byte[] GetFingerprint();
}
