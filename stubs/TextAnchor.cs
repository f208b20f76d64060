// Stand-in for Unity's UnityEngine.TextAnchor: the two values the game names.
namespace UnityEngine
{
    public enum TextAnchor
    {
        MiddleCenter = 4,
        LowerLeft = 6,
    }
}
