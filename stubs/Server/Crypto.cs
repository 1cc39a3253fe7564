// 程序网络后端的替身（stand-in for the program's web back end）：data 字段的加密，与客户端 CacheManager.DecryptString 对应。
using System.Security.Cryptography;
using System.Text;

public static class Crypto
{
    static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("DallaZa"));

    public static string Encrypt(string plain)
    {
        using var aes = Aes.Create();
        aes.Key = Key;
        aes.GenerateIV();
        var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plain), aes.IV);
        return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
    }
}
