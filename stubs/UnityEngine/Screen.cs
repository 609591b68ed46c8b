// A plain stand-in for the Unity engine, written from its callers; not Unity's own code.
namespace UnityEngine
{
    /// <summary>
    /// The screen, at one fixed resolution: there is no window.
    /// </summary>
    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }
}
