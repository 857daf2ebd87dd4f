/*
 * Checks start-up and the helpers without a full login. It checks that Awake patched the three
 * game handlers, how ServerIdentity.Current keys a server for each backend, and how Secret stores
 * strings and reads them back.
 */
using System.Linq;
using HarmonyLib;
using Xunit;

namespace EasyLogin.Tests;

public class StartTests
{
    public StartTests() => Game.Start();

    [Fact]
    public void Awake_PatchesTheGamesHandlers()
    {
        var patched = Harmony.GetAllPatchedMethods().Select(m => m.Name).ToList();
        Assert.Contains("RPC_Error", patched);
        Assert.Contains("RPC_ClientHandshake", patched);
        Assert.Contains("OnPasswordEntered", patched);
    }

    /// <summary>
    /// A Steam ID keys Steamworks, and a PlayFab host ID beats a join code. Steamworks with ID 0
    /// falls back to host and port (2456 is always passed). EOS gets no identity, so the key is
    /// null.
    /// </summary>
    [Theory]
    [InlineData(OnlineBackendType.Steamworks, 76561198000000001UL, "", "", "", "steam:76561198000000001")]
    [InlineData(OnlineBackendType.PlayFab, 0UL, "HOST1", "CODE1", "", "playfab:HOST1")]
    [InlineData(OnlineBackendType.PlayFab, 0UL, "", "CODE1", "", "code:CODE1")]
    [InlineData(OnlineBackendType.Steamworks, 0UL, "", "", "localhost", "ip:localhost:2456")]
    [InlineData(OnlineBackendType.EOS, 0UL, "", "", "", null)]
    public void Current_KeysTheServerByBackend(OnlineBackendType backend, ulong steamId, string playFabId,
        string joinCode, string host, string key)
    {
        ZNet.Join(backend, steamId, playFabId, joinCode, host, 2456);
        Assert.Equal(key, ServerIdentity.Current()?.Key);
    }

    [Fact]
    public void Protect_FallsBackToObfAndReadsBack()
    {
        string stored = Secret.Protect("hunter2");
        Assert.StartsWith("obf:", stored);
        Assert.DoesNotContain("hunter2", stored);
        Assert.Equal("hunter2", Secret.Unprotect(stored));
    }

    /// <summary>
    /// Plain strings, and tags it does not know, come back unchanged. The plain: tag is stripped,
    /// and an obf: body that cannot be decoded gives an empty string.
    /// </summary>
    [Theory]
    [InlineData("plain:abc", "abc")]
    [InlineData("abc", "abc")]
    [InlineData("abc:def", "abc:def")]
    [InlineData("obf:%%%", "")]
    public void Unprotect_TakesTheBranchOfItsTag(string stored, string plain)
    {
        Assert.Equal(plain, Secret.Unprotect(stored));
    }
}
