// 替身：BepInEx 模组加载器。只有插件用到的成员，不是真的加载器。
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }

        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
        }
    }

    public static class Paths
    {
        // 真加载器是游戏目录下的 BepInEx/config；这里以当前目录为准，测试可改成临时目录。
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string path;

        public ConfigFile(string path) => this.path = path;

        // 文件里有 `key = value` 就用它，否则用默认值；[section] 和 # 注释行跳过。
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            // Only reads the file and ignores section and description. The real BepInEx Bind also
            // writes the file back, with defaults and descriptions.
            var entry = new ConfigEntry<T> { Value = defaultValue };
            if (!File.Exists(path)) return entry;
            foreach (string line in File.ReadAllLines(path))
            {
                int eq = line.IndexOf('=');
                if (eq > 0 && line.Substring(0, eq).Trim() == key)
                    entry.Value = (T)Convert.ChangeType(line.Substring(eq + 1).Trim(), typeof(T));
            }
            return entry;
        }
    }

    public class ConfigEntry<T>
    {
        /// <summary>
        /// Here this is a plain property. In BepInEx, setting Value raises SettingChanged and can
        /// save the file.
        /// </summary>
        public T Value { get; set; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string source;

        public ManualLogSource(string source) => this.source = source;

        public void LogInfo(object data) => Console.WriteLine($"[Info   :{source}] {data}");
        public void LogWarning(object data) => Console.WriteLine($"[Warning:{source}] {data}");
        public void LogError(object data) => Console.WriteLine($"[Error  :{source}] {data}");
    }
}
