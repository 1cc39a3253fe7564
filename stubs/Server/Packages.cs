// 程序网络后端的替身（stand-in for the program's web back end）：供下载的小包，经 /files/{id}/{name} 提供。
// packages 目录下每个子目录打成 {目录名}.zip，每个文件原样提供，另有一个最小的模型文件；id 为不带扩展名的名字。
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

public static class Packages
{
    public static void Load(string root, Dictionary<string, (string name, byte[] bytes)> files)
    {
        foreach (var dir in Directory.GetDirectories(root))
        {
            using var zip = new MemoryStream();
            ZipFile.CreateFromDirectory(dir, zip);
            files[Path.GetFileName(dir)] = (Path.GetFileName(dir) + ".zip", zip.ToArray());
        }
        foreach (var file in Directory.GetFiles(root))
        {
            files[Path.GetFileNameWithoutExtension(file)] = (Path.GetFileName(file), File.ReadAllBytes(file));
        }
        // 模型文件：最小的 safetensors（8 字节小端头长度 + JSON 头，没有张量）
        var header = "{\"__metadata__\":{\"source\":\"DallaZa sample\"}}"u8.ToArray();
        files["demo"] = ("demo.safetensors", BitConverter.GetBytes((long)header.Length).Concat(header).ToArray());
    }

    // 种子里指向这些小包的条目，按字节填上大小和客户端校验的值（SHA-256，小写十六进制，同 MyUtils.ComputeHashAsync）
    public static void Describe(Store db, Dictionary<string, (string name, byte[] bytes)> files)
    {
        var extras = db.List("projects").OfType<JsonObject>().SelectMany(p => p["urlList"]?.AsArray() ?? new JsonArray())
            .SelectMany(u => u?["urlInfoExtras"]?.AsArray() ?? new JsonArray()).OfType<JsonObject>();
        foreach (var o in extras) Describe(o, "downUrl", "SHA256", files);
        foreach (var o in db.List("models").Concat(db.List("comfyui")).OfType<JsonObject>()) Describe(o, "url", "hash", files);
    }

    static void Describe(JsonObject o, string urlKey, string hashKey, Dictionary<string, (string name, byte[] bytes)> files)
    {
        if (Store.S(o, urlKey)?.Split('/') is not ["{base}", "files", var id, _] || !files.TryGetValue(id, out var f)) return;
        o[hashKey] = Convert.ToHexString(SHA256.HashData(f.bytes)).ToLowerInvariant();
        o["size"] = f.bytes.Length;
    }
}
