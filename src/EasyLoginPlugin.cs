/*
 * Sets the plugin up once, when BepInEx calls Awake. It keeps the logger and four settings in
 * static fields that the patches read, starts server identification and loads the saved passwords.
 * It applies the Harmony patches last, so a hooked game handler always finds the settings and the
 * store ready.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace EasyLogin;

/// <summary>BepInEx 创建的入口：读配置、认服务器、载入密码库，再挂上本程序集的补丁。</summary>
[BepInPlugin(Guid, "EasyLogin", "1.0.0")]
public class EasyLoginPlugin : BaseUnityPlugin
{
    /// <summary>
    /// Also used as the Harmony instance id, so the patches in this assembly are grouped under it.
    /// </summary>
    public const string Guid = "easylogin";

    internal static ManualLogSource Log;
    internal static ConfigEntry<bool> Enabled;
    internal static ConfigEntry<bool> ForgetOnPasswordError;
    internal static ConfigEntry<bool> EncryptWithWindowsUserKey;
    internal static ConfigEntry<bool> VerboseLog;

    private void Awake()
    {
        Log = Logger;
        Enabled = Config.Bind("General", "Enabled", true, "总开关：记住并自动填服务器密码。");
        ForgetOnPasswordError = Config.Bind("General", "ForgetOnPasswordError", true, "服务器报「密码错误」时删掉记住的密码。");
        EncryptWithWindowsUserKey = Config.Bind("General", "EncryptWithWindowsUserKey", true, "用当前 Windows 账号（DPAPI）加密密码，不可用时退化为混淆。");
        VerboseLog = Config.Bind("General", "VerboseLog", false, "打印识别到的服务器身份等详细日志。");

        ServerIdentity.Init();
        PasswordStore.Load();
        new Harmony(Guid).PatchAll(typeof(EasyLoginPlugin).Assembly);
        Log.LogInfo("EasyLogin 已加载。");
    }
}
