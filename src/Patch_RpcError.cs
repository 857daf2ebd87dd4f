/*
 * A Harmony postfix on ZNet's RPC_Error that drops the saved password for the current server when
 * the server reports the password error code and the plugin is enabled, or only logs a warning
 * when forgetting is turned off in config.
 */
using HarmonyLib;

namespace EasyLogin;

[HarmonyPatch(typeof(ZNet), "RPC_Error")]
internal static class Patch_RpcError
{
    // 服务端校验密码失败时发来的错误码。
    private const int ErrorPassword = 6;

    // 只在收到密码错误时才动密码库：其他错误码下密码可能是对的，丢了反而麻烦。
    private static void Postfix(int error)
    {
        try
        {
            if (error != ErrorPassword || !EasyLoginPlugin.Enabled.Value) return;
            if (!EasyLoginPlugin.ForgetOnPasswordError.Value)
            {
                EasyLoginPlugin.Log.LogWarning(
                    "服务器报告「密码错误」，但配置里关掉了自动遗忘，记录保留 —— " +
                    "下次还会自动填同样的密码，注意别再被锁在外面。");
                return;
            }
            PasswordStore.Forget(
                ServerIdentity.Current(),
                "服务端返回 Error(6) = ConnectionStatus.ErrorPassword");
        }
        catch (System.Exception e)
        {
            // Errors are logged, not rethrown, so a failure here cannot propagate out of the
            // patched RPC handler, which has already run by the time this postfix executes.
            EasyLoginPlugin.Log.LogError($"处理密码错误时出错：{e}");
        }
    }
}
