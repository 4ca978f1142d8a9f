// Stand-in for the maker's IO library: keeps a string unreadable at a glance in a settings file
// (AES with a key built into the program; not a protection against a determined reader).
using System.Security.Cryptography;
using System.Text;

namespace Eltador.IO;

public static class LowSecurityStringEncryptor
{
    private static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("Eltador settings obfuscation key"));

    /// <summary>Returns base64 of a random IV followed by the AES-CBC cipher text.</summary>
    public static string Encrypt(string plainText)
    {
        using var aes = Aes.Create();
        aes.Key = Key;
        aes.GenerateIV();
        var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);
        return Convert.ToBase64String([.. aes.IV, .. cipher]);
    }

    /// <summary>Throws when the text is not base64 or was not made by <see cref="Encrypt"/>.</summary>
    public static string Decrypt(string encryptedText)
    {
        var data = Convert.FromBase64String(encryptedText);
        using var aes = Aes.Create();
        aes.Key = Key;
        var plain = aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16));
        return Encoding.UTF8.GetString(plain);
    }
}
