/*
 * Works out which server the game is connected to and turns that into a stable string key. Init
 * must run first to cache the reflected ZNet static fields. Current then reads those fields plus
 * the matchmaking join code, fills an Identity, and chooses the key from the backend and whichever
 * values are present. Missing fields read as empty or zero instead of throwing, and when nothing
 * usable is found Current logs a warning and returns null.
 */
using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace EasyLogin;

/// <summary>
/// 读 ZNet 里的 private static 字段来判断「现在在哪个服务器」。
///
/// 用到的东西：ZNet.m_onlineBackend（当前用哪个对战匹配后端）、ZNet 私有字段里保存的
/// 这次连接的标识（`m_serverSteamID` / `m_serverPlayFabPlayerId` / `m_serverHost` /
/// `m_serverHostPort`），以及 `ZPlayFabMatchmaking.JoinCode`。
///
/// 标识本身由游戏赋值，这里只做读取，不改动。
/// 关键字段读不到时刻意不猜，打一条 WARN 后返回 null。
/// </summary>
internal static class ServerIdentity
{
    internal const int BackendSteam = 0;
    internal const int BackendPlayFab = 1;

    private static FieldInfo fSteamId;
    private static FieldInfo fPlayFabId;
    private static FieldInfo fHost;
    private static FieldInfo fPort;
    private static PropertyInfo pJoinCode;

    // 读房间码失败一次就别每次都反射，打一条 WARN 就算了
    private static bool joinCodeGivenUp;

    /// <summary>
    /// Must be called before Current. Until then the FieldInfo handles are null, every read yields
    /// empty or zero, and Current can only return null.
    /// </summary>
    internal static void Init()
    {
        fSteamId = AccessTools.Field(typeof(ZNet), "m_serverSteamID");
        fPlayFabId = AccessTools.Field(typeof(ZNet), "m_serverPlayFabPlayerId");
        fHost = AccessTools.Field(typeof(ZNet), "m_serverHost");
        fPort = AccessTools.Field(typeof(ZNet), "m_serverHostPort");
        if (fSteamId == null || fPlayFabId == null || fHost == null || fPort == null)
        {
            // 真缺了的话密码库会始终查不到 key，功能整块失灵；必须让人看见，而不是静默
            EasyLoginPlugin.Log.LogError("读不到 ZNet 的服务器标识字段（游戏版本可能变了）。"
                + $"steam={fSteamId != null} playfab={fPlayFabId != null} host={fHost != null} port={fPort != null}");
        }
    }

    /// <summary>
    /// Key and Kind are set only by Current. The remaining fields hold the raw values read and are
    /// used for logging and Describe.
    /// </summary>
    internal sealed class Identity
    {
        /// <summary>稳定的存储 key：steam:7656… / playfab:ABCDEF / code:XXXXXXXX / ip:1.2.3.4:2456</summary>
        public string Key;
        /// <summary>Steam | PlayFab | Code | IP</summary>
        public string Kind = "Unknown";

        public string SteamId = "";
        public string PlayFabId = "";
        public string Host = "";
        public int Port;
        public string JoinCode = "";
        public string ServerName = "";
        /// <summary>-1 读不到；0 Steam；1 PlayFab；2 EOS；3 CustomSocket</summary>
        public int Backend = -1;

        /// <summary>
        /// Any value outside 0 to 3, including the default -1, shows as "?".
        /// </summary>
        internal string BackendName => Backend switch
        {
            BackendSteam => "Steam",
            BackendPlayFab => "PlayFab",
            2 => "EOS",
            3 => "CustomSocket",
            _ => "?"
        };

        internal string Describe()
        {
            // Kind selects the wording, and an Identity whose Kind stayed Unknown describes its
            // backend instead.
            string text = Kind switch
            {
                "Steam" => $"Steam ID {SteamId}",
                "PlayFab" => $"跨平台 host {PlayFabId}" + (JoinCode.Length > 0 ? $"（房间码 {JoinCode}）" : ""),
                "Code" => $"跨平台房间码 {JoinCode}",
                "IP" => $"IP {Host}:{Port}",
                _ => $"未知（{BackendName} 后端，字段都是空的）"
            };
            // 加上世界名、方便人眼分辨；不参与匹配
            return string.IsNullOrEmpty(ServerName) ? text : $"{text}「{ServerName}」";
        }
    }

    /// <summary>
    /// 当前连接目标的身份。读不到（解析中 / 没连）时返回 null。
    /// </summary>
    internal static Identity Current()
    {
        try
        {
            ZNet net = ZNet.instance;
            if (net == null) return null;

            var id = new Identity();
            // The backend enum is stored as its integer so it can be compared with the named
            // constants and mapped by BackendName.
            id.Backend = (int)ZNet.m_onlineBackend;
            ulong raw = ReadUlong(fSteamId);
            // A zero Steam ID, which is also what ReadUlong returns for a missing field, is
            // treated as absent.
            id.SteamId = raw == 0 ? "" : raw.ToString();
            id.PlayFabId = ReadString(fPlayFabId);
            id.Host = ReadString(fHost);
            id.Port = ReadInt(fPort);
            id.JoinCode = ReadJoinCode();
            id.ServerName = WorldName(net);

            // 优先级：Steam → PlayFab → 房间码 → IP
            if (id.Backend == BackendSteam && id.SteamId.Length > 0)
            {
                // A Steam ID counts only on the Steam backend. On other backends a leftover value
                // is ignored and the later checks decide.
                id.Key = "steam:" + id.SteamId;
                id.Kind = "Steam";
            }
            else if (id.Backend == BackendPlayFab)
            {
                // On PlayFab the host player ID wins over the join code. For example, ID "ABC"
                // with code "XYZ" gives the key playfab:ABC.
                if (id.PlayFabId.Length > 0)
                {
                    id.Key = "playfab:" + id.PlayFabId;
                    id.Kind = "PlayFab";
                }
                else if (id.JoinCode.Length > 0)
                {
                    id.Key = "code:" + id.JoinCode;
                    id.Kind = "Code";
                }
            }
            if (id.Key == null && id.Host.Length > 0)
            {
                id.Key = "ip:" + id.Host + ":" + id.Port;
                id.Kind = "IP";
            }

            if (id.Key == null)
            {
                EasyLoginPlugin.Log.LogWarning($"识别不出当前服务器的身份（后端 {id.BackendName}）：" +
                    $"steamId='{id.SteamId}' playfabId='{id.PlayFabId}' host='{id.Host}' 房间码='{id.JoinCode}'");
                return null;
            }
            // Verbose mode prints every raw value next to the chosen key, so a wrong choice of key
            // can be traced.
            if (EasyLoginPlugin.VerboseLog.Value)
            {
                EasyLoginPlugin.Log.LogInfo(
                    $"当前服务器：{id.Describe()}  |  key={id.Key}  " +
                    $"steamId='{id.SteamId}' playfabId='{id.PlayFabId}' host='{id.Host}' port={id.Port} 房间码='{id.JoinCode}' 世界名='{id.ServerName}'");
            }
            return id;
        }
        catch (Exception e)
        {
            EasyLoginPlugin.Log.LogError($"识别服务器身份时出错：{e.GetType().Name} {e.Message}");
            // Any reflection or game error is logged and reported as no identity, the same result
            // as not being connected.
            return null;
        }
    }

    internal static string CurrentServerName()
    {
        // Unlike Current, this does not depend on the identity fields and swallows errors
        // silently, giving an empty name.
        try { return WorldName(ZNet.instance); }
        catch (Exception) { return ""; }
    }

    private static string WorldName(ZNet net)
    {
        if (net == null) return "";
        return net.GetWorldName() ?? "";
    }

    private static string ReadString(FieldInfo f)
    {
        if (f == null) return "";
        object v = f.GetValue(null);
        // A non-string value makes the cast throw, and Current's catch then turns that into a null
        // identity.
        return (string)v ?? "";
    }

    private static ulong ReadUlong(FieldInfo f)
    {
        if (f == null) return 0;
        object v = f.GetValue(null);
        if (v == null) return 0;
        // A value that cannot convert, for example a negative or non-numeric one, gives 0, which
        // Current treats as no Steam ID.
        try { return Convert.ToUInt64(v); } catch (Exception) { return 0; }
    }

    private static int ReadInt(FieldInfo f)
    {
        if (f == null) return 0;
        object v = f.GetValue(null);
        if (v == null) return 0;
        // Out-of-range or unconvertible values give port 0, which still appears in an IP key.
        try { return Convert.ToInt32(v); } catch (Exception) { return 0; }
    }

    private static string ReadJoinCode()
    {
        // The property is looked up once and cached. Any failure sets joinCodeGivenUp, so later
        // calls return empty with no reflection, and only the exception path logs a warning.
        if (joinCodeGivenUp) return "";
        try
        {
            if (pJoinCode == null)
            {
                Type t = AccessTools.TypeByName("ZPlayFabMatchmaking");
                if (t == null)
                {
                    joinCodeGivenUp = true;
                    return "";
                }
                pJoinCode = t.GetProperty("JoinCode", BindingFlags.Public | BindingFlags.Static);
                if (pJoinCode == null)
                {
                    joinCodeGivenUp = true;
                    return "";
                }
            }
            object v = pJoinCode.GetValue(null, null);
            // The cast expects a string. If it fails, control lands in the catch and further reads
            // are disabled.
            return v == null ? "" : (string)v;
        }
        catch (Exception e)
        {
            joinCodeGivenUp = true;
            EasyLoginPlugin.Log.LogWarning($"读房间码失败，之后不再尝试：{e.GetType().Name} {e.Message}");
            return "";
        }
    }
}
