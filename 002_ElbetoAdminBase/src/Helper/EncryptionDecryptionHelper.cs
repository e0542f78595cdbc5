/*
 * AES-256-CBC with PKCS7 padding over UTF-8 text, base64 on the outside, with the key and vector of
 * CommonConsts. The server reads the key and vector from the X-VF-ENC-CRYPTO header, which
 * EncodeVectorKey builds as base64 of "vector:key".
 */
using System.Security.Cryptography;
using System.Text;

namespace Elbeto.Admin.Base.Helper;

public static class EncryptionDecryptionHelper
{
    public static string Encrypt(string plainText)
    {
        using Aes aes = CreateAes();
        byte[] bytes = Encoding.UTF8.GetBytes(plainText);
        return Convert.ToBase64String(aes.EncryptCbc(bytes, aes.IV));
    }

    /// <summary>Returns an empty string when the text is not a ciphertext of this key.</summary>
    public static string Decrypt(string cipherText)
    {
        try
        {
            using Aes aes = CreateAes();
            return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(cipherText), aes.IV));
        }
        catch (Exception ex) when (ex is FormatException or CryptographicException)
        {
            return string.Empty;
        }
    }

    public static string EncodeVectorKey(string vector, string key) =>
        Convert.ToBase64String(Encoding.UTF8.GetBytes(vector + ":" + key));

    private static Aes CreateAes()
    {
        Aes aes = Aes.Create();
        aes.Key = Encoding.UTF8.GetBytes(CommonConsts.X_Log_Crypto_Enc_Key);
        aes.IV = Encoding.UTF8.GetBytes(CommonConsts.X_Log_Crypto_Vector);
        return aes;
    }
}
