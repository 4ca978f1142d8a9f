// Stand-in for the licence library: the bytes that identify this machine.
namespace Eltador.License;

public interface IFingerprintProvider
{
    byte[] GetFingerprint();
}
