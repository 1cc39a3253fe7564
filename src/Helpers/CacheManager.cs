/*
 * Persistent key/value store backed by cache.json in the app cache directory, which also decrypts
 * payloads from server responses. The constructor loads the whole file into a dictionary once;
 * reads are then served from memory. Every write (SaveToCache, Clear) changes that dictionary and
 * rewrites the entire file while holding its lock. After a restart, values come back as Json.NET
 * types rather than their original types, which is why Get<T> falls back to parsing the value's
 * text.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace Wpf.Ui.Demo.Mvvm.Helpers
{
    /// <summary>
    /// 本地键值缓存，全部保存在缓存目录下的 cache.json，重启后仍然有效；
    /// 同时负责解密服务器响应里的 data 字段
    /// </summary>
    public class CacheManager
    {
        // data 字段的加密方式：AES-256，CBC 模式，PKCS7 填充，
        // 密钥为 UTF-8 字符串 "DallaZaDallaZaDallaZaDallaZa2024"（32 字节），
        // IV 为 UTF-8 字符串 "DallaZa-AES-IV16"（16 字节），
        // 明文为 UTF-8 的 JSON，密文以 Base64 文本传输
        private const string AesKey = "DallaZaDallaZaDallaZaDallaZa2024";
        private const string AesIV = "DallaZa-AES-IV16";

        private static CacheManager _instance;
        private static readonly object _lock = new object();

        private readonly string _cacheFile;
        /// <summary>
        /// The dictionary doubles as the lock object for every read and write.
        /// </summary>
        private readonly Dictionary<string, object> _cache;

        public CacheManager(string cacheDir)
        {
            _cacheFile = Path.Combine(cacheDir, "cache.json");
            // Load returns an empty dictionary when the file is missing, unreadable, corrupt or
            // holds JSON null, so construction does not fail on a bad cache file.
            _cache = Load();
        }

        public static CacheManager instance()
        {
            if (_instance == null)
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        // The singleton always uses the MyUtils cache path; the public constructor
                        // accepts any directory.
                        _instance = new CacheManager(MyUtils.instance().getCachePath());
                    }
                }
            }
            return _instance;
        }

        /// <summary>
        /// 清空缓存（安装路径等记录都会丢失）
        /// </summary>
        public static void clearCache()
        {
            instance().Clear();
        }

        public void Clear()
        {
            lock (_cache)
            {
                _cache.Clear();
                // The empty state is written to disk immediately, so the clear survives a restart.
                Save();
            }
        }

        public void SaveToCache(string key, object value)
        {
            lock (_cache)
            {
                _cache[key] = value;
                // Each call rewrites the whole file; the in-memory value is set before Save, so an
                // IO error is thrown after the change in memory has already happened.
                Save();
            }
        }

        public object GetFromCache(string key)
        {
            lock (_cache)
            {
                // A missing key returns null, so a stored null and an absent key look the same.
                return _cache.TryGetValue(key, out object value) ? value : null;
            }
        }

        /// <summary>
        /// 读取以 JSON 文本保存的值
        /// </summary>
        public T Get<T>(string key)
        {
            object value = GetFromCache(key);
            if (value == null)
            {
                return default;
            }
            // A value that still has type T (stored during this session) is returned as is; for
            // example, a string saved earlier comes back unchanged.
            if (value is T t)
            {
                return t;
            }
            // Otherwise the text is parsed as JSON. After a restart a stored object is a JObject
            // whose ToString is its JSON, and a stored JSON string such as pathList is parsed into
            // T.
            return JsonConvert.DeserializeObject<T>(value.ToString());
        }

        public string DecryptString(string cipherText)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(AesKey);
                // Bad Base64 throws FormatException, and a wrong key or corrupt data throws
                // CryptographicException; both reach the caller.
                byte[] plain = aes.DecryptCbc(Convert.FromBase64String(cipherText), Encoding.UTF8.GetBytes(AesIV), PaddingMode.PKCS7);
                return Encoding.UTF8.GetString(plain);
            }
        }

        private Dictionary<string, object> Load()
        {
            try
            {
                if (File.Exists(_cacheFile))
                {
                    var data = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(_cacheFile));
                    if (data != null)
                    {
                        return data;
                    }
                }
            }
            catch (Exception)
            {
                // 缓存文件损坏时从空缓存开始
            }
            return new Dictionary<string, object>();
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_cacheFile));
            // Creating the directory first lets the very first save work before the cache folder
            // exists; the call does nothing if the folder already exists.
            File.WriteAllText(_cacheFile, JsonConvert.SerializeObject(_cache));
        }
    }
}
