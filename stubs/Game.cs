// 替身：游戏本体（assembly_valheim.dll）里插件碰到的部分。不联网，只记下游戏会显示什么。
public enum OnlineBackendType
{
    Steamworks,
    PlayFab,
    EOS,
    CustomSocket
}

public class ZRpc
{
}

public class ZPlayFabMatchmaking
{
    public static string JoinCode { get; set; } = "";
}

public class ZNet : UnityEngine.MonoBehaviour
{
    public static ZNet instance;
    public static OnlineBackendType m_onlineBackend;

    // 这次连接的目标，由游戏赋值；ServerIdentity 按名字读。
    private static ulong m_serverSteamID;
    private static string m_serverPlayFabPlayerId = "";
    private static string m_serverHost = "";
    private static int m_serverHostPort;
    private static string m_worldName = "";

    // 游戏界面的状态：密码框是否打开、最后一次发出去的密码、服务端报的错误码。
    public bool PasswordDialogOpen;
    public string SentPassword;
    public int ConnectionStatus;
    private ZRpc m_passwordRpc;

    public ZNet() => instance = this;

    /// <summary>示例用：设定正要加入的服务器。</summary>
    public static void Join(OnlineBackendType backend, ulong steamId = 0, string playFabId = "",
        string joinCode = "", string host = "", int port = 0, string world = "")
    {
        m_onlineBackend = backend;
        m_serverSteamID = steamId;
        m_serverPlayFabPlayerId = playFabId;
        ZPlayFabMatchmaking.JoinCode = joinCode;
        m_serverHost = host;
        m_serverHostPort = port;
        m_worldName = world;
    }

    public string GetWorldName() => m_worldName;

    private void RPC_Error(ZRpc rpc, int error) => ConnectionStatus = error;

    private void RPC_ClientHandshake(ZRpc rpc, bool needPassword, string serverPasswordSalt)
    {
        if (!needPassword)
        {
            SendPeerInfo(rpc);
            return;
        }
        m_passwordRpc = rpc;
        PasswordDialogOpen = true;
    }

    private void OnPasswordEntered(string pwd)
    {
        if (string.IsNullOrEmpty(pwd)) return;
        PasswordDialogOpen = false;
        SendPeerInfo(m_passwordRpc, pwd);
    }

    /// <summary>
    /// Here this only records the password. Valheim's SendPeerInfo sends the player's peer info,
    /// password included, over the RPC.
    /// </summary>
    private void SendPeerInfo(ZRpc rpc, string password = "") => SentPassword = password;
}
