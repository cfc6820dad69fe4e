// Stand-in for the Unity engine, which is not rebuilt here: only the UnityEngine types and members
// that this library uses. Whoever drives the frames (the example, a test) sets Time.deltaTime.
namespace UnityEngine
{
    public class GameObject
    {
    }

    public class AssetBundle
    {
    }

    public enum NetworkReachability
    {
    }

    public static class Time
    {
        public static float deltaTime;
    }
}
