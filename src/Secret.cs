/*
 * Turns a password into a prefixed string for storage and back again. Protect tags its output
 * dpapi: when Windows user-key encryption is enabled and has not failed before; otherwise it uses
 * obf:. Unprotect picks the decoder from the text before the first colon. Both directions share
 * the XOR key bytes, and the dpapiUsable flag is turned off for the rest of the process after a
 * single DPAPI failure.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace EasyLogin;

/// <summary>
/// 密码在 servers.json 里的存储方式。
///
/// 开启时用 DPAPI（当前 Windows 账号）加密；不可用或关闭时退化为 XOR 混淆，
/// 只挡「别人打开文件一眼看到口令」，不是真正的加密。
/// 读时按前缀分发（plain: / obf: / dpapi:），没前缀的当明文。
/// </summary>
internal static class Secret
{
    // 固定常量：换掉它会让已有的 obf: 记录读不出来。
    private const string XorKey = "EasyLogin/1.0/valheim-server-password-store";
    private static readonly byte[] XorBytes = Encoding.UTF8.GetBytes(XorKey);

    // DPAPI 是否可用（Protect 抛过一次异常后就不再尝试）。
    private static bool dpapiUsable = true;

    /// <summary>把明文编码成可写进文件的字符串（内部会加前缀）。</summary>
    public static string Protect(string plain)
    {
        // Null is treated as empty, so Protect still returns a tagged string, here a prefix
        // followed by empty Base64.
        if (plain == null) plain = "";

        if (EasyLoginPlugin.EncryptWithWindowsUserKey.Value && dpapiUsable)
        {
            try
            {
                byte[] protectedBytes = DpapiProtect(Encoding.UTF8.GetBytes(plain));
                return "dpapi:" + Convert.ToBase64String(protectedBytes);
            }
            catch (Exception e)
            {
                // Once this flag is cleared, every later Protect call in this process goes
                // straight to the XOR path, even while the setting stays on.
                dpapiUsable = false;
                EasyLoginPlugin.Log.LogWarning($"DPAPI 不可用，退化为简单混淆存储（功能不受影响）：{e.GetType().Name} {e.Message}");
                // 继续往下用 XOR 兜底
            }
        }

        return "obf:" + Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(plain)));
    }

    /// <summary>把 servers.json 里读出来的字符串还原成明文。</summary>
    public static string Unprotect(string stored)
    {
        if (string.IsNullOrEmpty(stored)) return "";

        int colon = stored.IndexOf(':');
        // No colon, or a colon at index 0, means there is no prefix. For example, ":abc" is
        // returned whole.
        if (colon <= 0) return stored; // 没前缀就当明文

        string tag = stored.Substring(0, colon);
        string rest = stored.Substring(colon + 1);
        try
        {
            switch (tag)
            {
                case "plain":
                    return rest;
                case "obf":
                    return Encoding.UTF8.GetString(Xor(Convert.FromBase64String(rest)));
                case "dpapi":
                    return Encoding.UTF8.GetString(DpapiUnprotect(Convert.FromBase64String(rest)));
                default:
                    EasyLoginPlugin.Log.LogWarning($"看不懂的密码存储格式：{tag}，按明文处理。");
                    // An unknown tag returns the full stored string, prefix included, not just the
                    // part after the colon.
                    return stored;
            }
        }
        catch (Exception e)
        {
            // 最典型的是换了 Windows 账号 / 换了电脑，DPAPI 解不开。丢掉，交给人重输。
            EasyLoginPlugin.Log.LogError($"解密密码失败（{tag}）：{e.GetType().Name} {e.Message}。" +
                $"如果你换过 Windows 账号或换过电脑，把 servers.json 里这条记录删掉重输即可。");
            // Returning empty instead of throwing lets callers treat an undecodable record like a
            // missing password.
            return "";
        }
    }

    private static byte[] DpapiProtect(byte[] data)
    {
        return ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser);
    }

    private static byte[] DpapiUnprotect(byte[] data)
    {
        return ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser);
    }

    private static byte[] Xor(byte[] data)
    {
        var outBytes = new byte[data.Length];
        for (int i = 0; i < data.Length; i++)
            outBytes[i] = (byte)(data[i] ^ XorBytes[i % XorBytes.Length]);
        return outBytes;
    }
}
