// Stand-in for the licence library: the machine's fingerprint, a hash of its name and the user's.
using System.Security.Cryptography;
using System.Text;

namespace Eltador.License;

public class FingerprintProvider : IFingerprintProvider
{
    public byte[] GetFingerprint() =>
        SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "\n" + Environment.UserName));
}
