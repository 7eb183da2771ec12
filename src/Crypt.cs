using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// AES-256 (CBC) for reconnect and continue tickets: Base64 of a random IV followed by the cipher
/// text. A bad ticket throws.
/// </summary>
public static class Crypt
{
    public static string Encrypt(string plainText, string key)
    {
        using (Aes aes = Aes.Create())
        {
            aes.Key = Encoding.UTF8.GetBytes(key);
            byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);
            return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
        }
    }

    public static string Decrypt(string cipherText, string key)
    {
        byte[] ticket = Convert.FromBase64String(cipherText);
        using (Aes aes = Aes.Create())
        {
            aes.Key = Encoding.UTF8.GetBytes(key);
            return Encoding.UTF8.GetString(aes.DecryptCbc(ticket.AsSpan(16), ticket.AsSpan(0, 16)));
        }
    }
}
