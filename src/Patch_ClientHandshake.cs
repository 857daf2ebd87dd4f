/*
 * Fills in a remembered password after the game's handshake handler has already opened the dialog.
 * Any exception is logged and swallowed, which leaves the dialog to the player.
 */
using HarmonyLib;

namespace EasyLogin;

[HarmonyPatch(typeof(ZNet), "RPC_ClientHandshake")]
internal static class Patch_ClientHandshake
{
    // 游戏已经打开密码框之后：有记住的密码就交给游戏自己的 OnPasswordEntered，由它关框并发送。
    private static void Postfix(ZNet __instance, bool needPassword)
    {
        try
        {
            if (!EasyLoginPlugin.Enabled.Value || !needPassword) return;
            ServerIdentity.Identity id = ServerIdentity.Current();
            string pwd = PasswordStore.Get(id);
            // 没有记录（或解不开）时密码框留给玩家
            if (string.IsNullOrEmpty(pwd)) return;
            // Reflection still goes through the Harmony patch, so Patch_PasswordEntered also runs
            // here and stores the same password again under the same key.
            AccessTools.Method(typeof(ZNet), "OnPasswordEntered").Invoke(__instance, new object[] { pwd });
            EasyLoginPlugin.Log.LogInfo($"已为 {id.Describe()} 自动填入密码。");
        }
        catch (System.Exception e)
        {
            EasyLoginPlugin.Log.LogError($"自动填密码时出错：{e}");
        }
    }
}
