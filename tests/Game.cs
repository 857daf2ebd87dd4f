/*
 * Shared test host. Its static constructor runs once per test run: it points BepInEx at a fresh
 * temp folder, calls the plugin's Awake and creates the one ZNet that every test drives. Start is
 * empty and only touches the class, so that the constructor has run.
 */
using System;
using System.IO;
using System.Reflection;
using BepInEx;
using EasyLogin;
using Xunit;

// 补丁和 ZNet 都是静态的，测试不能并行。
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EasyLogin.Tests;

/// <summary>和 example 一样当宿主：Awake 一次，再按名字调 ZNet 的私有处理函数。</summary>
internal static class Game
{
    internal static readonly ZNet Net;

    static Game()
    {
        // Has to be set before the plugin is constructed, because its constructor builds the
        // config file path and Awake loads servers.json from this folder.
        Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "easylogin-tests-" + Guid.NewGuid());
        Call(new EasyLoginPlugin(), "Awake");
        Net = new ZNet();
    }

    internal static void Start() { }

    internal static void Handshake()
    {
        Net.SentPassword = null;
        Call(Net, "RPC_ClientHandshake", new ZRpc(), true, "salt");
    }

    internal static void Type(string pwd) => Call(Net, "OnPasswordEntered", pwd);

    internal static void Error(int error) => Call(Net, "RPC_Error", new ZRpc(), error);

    private static void Call(object target, string method, params object[] args) =>
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
}
