// 示例宿主：先当加载器（创建插件、调 Awake），再当游戏（每行一个事件，按名字调 ZNet 的私有处理函数）。
using System;
using System.Reflection;
using EasyLogin;

var plugin = new EasyLoginPlugin();
// Awake is private, so it is called through reflection. It applies the Harmony patches, so it has
// to run before the first event is handled.
Invoke(plugin, "Awake");
var znet = new ZNet();
var rpc = new ZRpc();

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (w.Length == 0) continue;
    // Optional trailing fields, such as the world name, read as an empty string when they are left
    // out.
    string Arg(int i) => i < w.Length ? w[i] : "";
    // Cleared before each event, so the report below only shows a password that this event sent.
    znet.SentPassword = null;
    switch (w[0])
    {
        case "steam": ZNet.Join(OnlineBackendType.Steamworks, steamId: ulong.Parse(w[1]), world: Arg(2)); break;
        case "playfab": ZNet.Join(OnlineBackendType.PlayFab, playFabId: w[1], world: Arg(2)); break;
        case "code": ZNet.Join(OnlineBackendType.PlayFab, joinCode: w[1], world: Arg(2)); break;
        case "ip": ZNet.Join(OnlineBackendType.CustomSocket, host: w[1], port: int.Parse(w[2]), world: Arg(3)); break;
        // Simulates a server that needs a password; the game's handler does nothing with the salt.
        case "handshake": Invoke(znet, "RPC_ClientHandshake", rpc, true, "salt"); break;
        case "type": Invoke(znet, "OnPasswordEntered", Arg(1)); break;
        case "error": Invoke(znet, "RPC_Error", rpc, int.Parse(w[1])); break;
        default: Console.WriteLine($"看不懂：{line}"); continue;
    }
    // Only handshake and typing events can open the dialog or send a password, so only they get a
    // status report.
    if (w[0] is not ("handshake" or "type")) continue;
    if (znet.PasswordDialogOpen) Console.WriteLine("[游戏] 密码框打开，等玩家输入");
    if (znet.SentPassword != null) Console.WriteLine($"[游戏] 已发送密码：{znet.SentPassword}");
}

// The game handlers are private instance methods, so they are looked up by name with non-public
// binding.
static void Invoke(object target, string method, params object[] args) =>
    target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
