// Stand-in for Unity's UnityEngine.UI.CanvasScaler: only the member this game calls.
namespace UnityEngine.UI
{
    public class CanvasScaler : Behaviour
    {
        public float scaleFactor { get; set; } = 1f;
    }
}
