using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// AES-CBC with PKCS7 padding; the cipher text travels as base64. The key bytes are the SHA-256 of
/// the key string and the IV bytes are the IV string's UTF-8 bytes, cut or zero-padded to one
/// block, so any string serves as either. The servers derive them the same way.
/// </summary>
public class Encoder
{
    private const string _defaultKey = "YOUR_AES_KEY";
    private const string _defaultIV = "YOUR_AES_IV";

    public static string AES_encrypt(string plain)
    {
        return AES_encrypt(plain, _defaultKey, _defaultIV);
    }

    public static string AES_decrypt(string cipher)
    {
        return AES_decrypt(cipher, _defaultKey, _defaultIV);
    }

    public static string AES_encrypt(string plain, string key, string hexIV)
    {
        using (Aes aes = CreateAes(key))
        {
            byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plain), IVBytes(hexIV));
            return Convert.ToBase64String(cipher);
        }
    }

    public static string AES_decrypt(string cipher, string key, string iv)
    {
        using (Aes aes = CreateAes(key))
        {
            byte[] plain = aes.DecryptCbc(Convert.FromBase64String(cipher), IVBytes(iv));
            return Encoding.UTF8.GetString(plain);
        }
    }

    private static Aes CreateAes(string key)
    {
        Aes aes = Aes.Create();
        aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
        return aes;
    }

    private static byte[] IVBytes(string iv)
    {
        byte[] bytes = new byte[16];
        byte[] given = Encoding.UTF8.GetBytes(iv);
        Array.Copy(given, bytes, Math.Min(given.Length, bytes.Length));
        return bytes;
    }
}
