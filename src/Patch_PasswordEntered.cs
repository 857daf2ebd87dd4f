/*
 * While the plugin is enabled, stores every non-empty password that OnPasswordEntered receives,
 * including auto-filled ones, for whatever server ServerIdentity.Current reports at that moment.
 */
using HarmonyLib;

namespace EasyLogin;

[HarmonyPatch(typeof(ZNet), "OnPasswordEntered")]
internal static class Patch_PasswordEntered
{
    // 玩家在密码框里输入时就记下：服务端回 Error(6) 时再由 Patch_RpcError 删掉。
    private static void Postfix(string pwd)
    {
        try
        {
            if (!EasyLoginPlugin.Enabled.Value || string.IsNullOrEmpty(pwd)) return;
            PasswordStore.Remember(ServerIdentity.Current(), pwd);
        }
        catch (System.Exception e)
        {
            EasyLoginPlugin.Log.LogError($"记住密码时出错：{e}");
        }
    }
}
