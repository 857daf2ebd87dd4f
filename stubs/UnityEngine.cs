// 替身：Unity 引擎（UnityEngine.dll）。只有插件用到的 MonoBehaviour，不是真的引擎。
namespace UnityEngine;

public class MonoBehaviour
{
}
