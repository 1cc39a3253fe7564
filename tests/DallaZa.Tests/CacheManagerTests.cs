/*
 * Tests CacheManager in a fresh temporary directory per test, which Dispose deletes. Values saved
 * there must come back from a new instance on the same directory until Clear is called. A
 * cache.json that is not valid JSON must load as empty and still accept writes. DecryptString must
 * undo AES-CBC, PKCS7 text sent as Base64.
 */
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Xunit;

namespace DallaZa.Tests
{
    public class CacheManagerTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "dallaza-cache-" + Guid.NewGuid());

        public void Dispose()
        {
            if (Directory.Exists(_dir))
            {
                Directory.Delete(_dir, true);
            }
        }

        [Fact]
        public void ValuesSurviveANewInstanceUntilCleared()
        {
            var cache = new CacheManager(_dir);
            cache.SaveToCache("theme", "Dark");
            cache.SaveToCache("LanguageIndex", 1);
            cache.SaveToCache("HumanSelectedProjects", JsonConvert.SerializeObject(new Dictionary<string, bool> { ["p1"] = true }));

            var reopened = new CacheManager(_dir);
            Assert.Equal("Dark", reopened.GetFromCache("theme"));
            // GetFromCache returns object, and after a reload the number's boxed type need not be
            // int, so it is converted before comparing.
            Assert.Equal(1, Convert.ToInt32(reopened.GetFromCache("LanguageIndex")));
            Assert.True(reopened.Get<Dictionary<string, bool>>("HumanSelectedProjects")["p1"]);
            Assert.Null(reopened.GetFromCache("AiPath"));

            reopened.Clear();
            // A new instance is read here so the check covers the stored file, not only the
            // instance that was cleared.
            Assert.Null(new CacheManager(_dir).GetFromCache("theme"));
        }

        [Fact]
        public void DamagedCacheFileStartsEmpty()
        {
            Directory.CreateDirectory(_dir);
            File.WriteAllText(Path.Combine(_dir, "cache.json"), "{not json");

            var cache = new CacheManager(_dir);
            Assert.Null(cache.GetFromCache("theme"));
            cache.SaveToCache("theme", "Light");
            Assert.Equal("Light", new CacheManager(_dir).GetFromCache("theme"));
        }

        [Fact]
        public void DecryptStringReadsTheServerScheme()
        {
            // AES-256-CBC, PKCS7, key/IV as UTF-8 strings, Base64 text
            const string json = "[{\"_id\":\"p1\",\"Name\":\"项目\"}]";
            using var aes = Aes.Create();
            aes.Key = Encoding.UTF8.GetBytes("DallaZaDallaZaDallaZaDallaZa2024");
            // The cipher is built here with the platform's Aes, apart from CacheManager, so the
            // test checks the program's decryption against the standard scheme rather than against
            // itself.
            byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(json), Encoding.UTF8.GetBytes("DallaZa-AES-IV16"), PaddingMode.PKCS7);

            Assert.Equal(json, new CacheManager(_dir).DecryptString(Convert.ToBase64String(cipher)));
        }
    }
}
