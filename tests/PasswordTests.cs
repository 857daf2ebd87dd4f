/*
 * Runs the login flow end to end through the shared Game host, using Steam joins. The store, the
 * settings and the ZNet are shared across tests, so each test uses its own Steam IDs and puts back
 * any setting it changes.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EasyLogin.Tests;

public class PasswordTests
{
    public PasswordTests() => Game.Start();

    private static void Join(ulong steamId) => ZNet.Join(OnlineBackendType.Steamworks, steamId);

    // 加入服务器、服务器要密码、玩家输入
    private static void TypeFor(ulong steamId, string pwd)
    {
        Join(steamId);
        Game.Handshake();
        Game.Type(pwd);
    }

    [Fact]
    public void TypedPassword_IsStoredObfuscatedUnderTheServersKey()
    {
        TypeFor(76561198000000011, "hunter2");

        string json = File.ReadAllText(PasswordStore.FilePath);
        // The record key is "steam:" plus the ID, and the stored value is expected to carry the
        // obf: tag rather than the plain password.
        Assert.StartsWith("obf:", (string)JObject.Parse(json)["steam:76561198000000011"]["Password"]);
        Assert.DoesNotContain("hunter2", json);
    }

    [Fact]
    public void Handshake_FillsInOnlyTheRememberedServer()
    {
        TypeFor(76561198000000021, "swordfish");

        // The same server is still joined, so this handshake is auto-filled and the dialog closes.
        Game.Handshake();
        Assert.False(Game.Net.PasswordDialogOpen);
        Assert.Equal("swordfish", Game.Net.SentPassword);

        // This other server has no record, so its dialog stays open and nothing is sent.
        Join(76561198000000022);
        Game.Handshake();
        Assert.True(Game.Net.PasswordDialogOpen);
        Assert.Null(Game.Net.SentPassword);
    }

    [Fact]
    public void Error6_ForgetsButOtherErrorsOrTheSettingOffKeep()
    {
        TypeFor(76561198000000031, "letmein");

        // Error 3, and error 6 while ForgetOnPasswordError is off, must both keep the password;
        // the next handshake still sending it proves that.
        Game.Error(3);
        EasyLoginPlugin.ForgetOnPasswordError.Value = false;
        Game.Error(6);
        EasyLoginPlugin.ForgetOnPasswordError.Value = true;
        Game.Handshake();
        Assert.Equal("letmein", Game.Net.SentPassword);

        Game.Error(6);
        Game.Handshake();
        Assert.True(Game.Net.PasswordDialogOpen);
        Assert.Null(Game.Net.SentPassword);
    }

    [Fact]
    public void Disabled_NeitherStoresNorFillsIn()
    {
        TypeFor(76561198000000041, "stored");
        EasyLoginPlugin.Enabled.Value = false;
        try
        {
            Game.Handshake();
            Assert.True(Game.Net.PasswordDialogOpen);

            Join(76561198000000042);
            Game.Type("typed");
            Assert.Null(PasswordStore.Get(ServerIdentity.Current()));
        }
        finally
        {
            EasyLoginPlugin.Enabled.Value = true;
        }
    }
}
