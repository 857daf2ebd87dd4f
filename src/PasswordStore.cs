/*
 * Keeps remembered passwords in a dictionary that is read from servers.json in the BepInEx config
 * folder and written back to it. Remember and Forget each change one entry and rewrite the whole
 * file at once. Get only reads memory, so it sees nothing from disk until Load has run, which
 * Awake does.
 */
using System.Collections.Generic;
using System.IO;
using BepInEx;
using Newtonsoft.Json;

namespace EasyLogin;

/// <summary>
/// servers.json：按 Identity.Key 存每个服务器的密码（Secret.Protect 之后的形式），
/// 旁边写上 Describe()，方便人看文件时知道是哪个服务器。
/// </summary>
internal static class PasswordStore
{
    internal sealed class Record
    {
        public string Server;
        public string Password;
    }

    private static Dictionary<string, Record> records = new();

    internal static string FilePath => Path.Combine(Paths.ConfigPath, "servers.json");

    internal static void Load()
    {
        // A missing file, or JSON that is the literal null, gives an empty store. Invalid JSON
        // throws out of Load, and so out of Awake.
        records = File.Exists(FilePath)
            ? JsonConvert.DeserializeObject<Dictionary<string, Record>>(File.ReadAllText(FilePath)) ?? new()
            : new();
    }

    internal static void Remember(ServerIdentity.Identity id, string password)
    {
        // 认不出服务器时 ServerIdentity 已经打过 WARN
        if (id == null) return;
        string server = id.Describe();
        // The same key overwrites the old record, so typing a new password for a server replaces
        // the earlier one.
        records[id.Key] = new Record { Server = server, Password = Secret.Protect(password) };
        Save();
        EasyLoginPlugin.Log.LogInfo($"已记住 {server} 的密码。");
    }

    /// <summary>记住的明文密码；没有记录时返回 null。</summary>
    internal static string Get(ServerIdentity.Identity id)
    {
        if (id == null || !records.TryGetValue(id.Key, out Record r)) return null;
        return Secret.Unprotect(r.Password);
    }

    internal static void Forget(ServerIdentity.Identity id, string reason)
    {
        if (id == null)
        {
            EasyLoginPlugin.Log.LogWarning($"认不出当前服务器，没有删除任何密码（{reason}）。");
            return;
        }
        // Remove returns false when there was no record, and then the file is left untouched.
        if (!records.Remove(id.Key))
        {
            EasyLoginPlugin.Log.LogInfo($"{id.Describe()} 没有记住的密码，无需删除（{reason}）。");
            return;
        }
        Save();
        EasyLoginPlugin.Log.LogInfo($"已删除 {id.Describe()} 的密码：{reason}");
    }

    private static void Save()
    {
        // The config folder may not exist yet, as with a fresh test directory.
        Directory.CreateDirectory(Paths.ConfigPath);
        File.WriteAllText(FilePath, JsonConvert.SerializeObject(records, Formatting.Indented));
    }
}
