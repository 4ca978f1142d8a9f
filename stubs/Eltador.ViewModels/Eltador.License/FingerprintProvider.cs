// Stand-in for the licence library: the machine's fingerprint, a SHA-256 hash of the machine and
// user names.
using System.Security.Cryptography;
using System.Text;

namespace Eltador.License;

public class FingerprintProvider : IFingerprintProvider
{
    public byte[] GetFingerprint() => SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
}
