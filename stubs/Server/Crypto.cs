// 程序网络后端的替身（stand-in for the program's web back end）：data 字段的加密，
// 与客户端 CacheManager.DecryptString 相同：AES-256-CBC、PKCS7，固定密钥与 IV，Base64 文本。
using System.Security.Cryptography;
using System.Text;

public static class Crypto
{
    static readonly byte[] Key = Encoding.UTF8.GetBytes("DallaZaDallaZaDallaZaDallaZa2024");
    static readonly byte[] IV = Encoding.UTF8.GetBytes("DallaZa-AES-IV16");

    public static string Encrypt(string plain)
    {
        using var aes = Aes.Create();
        aes.Key = Key;
        return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(plain), IV, PaddingMode.PKCS7));
    }
}
