// Stand-in for Unity's Standard Assets image effect ColorCorrectionRamp: only its enabled switch is used.
namespace UnityStandardAssets.ImageEffects
{
    public class ColorCorrectionRamp : UnityEngine.MonoBehaviour
    {
    }
}
