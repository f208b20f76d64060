// Stand-in for Unity's UnityEngine.TextAsset, AudioClip, AudioSource, Camera and ScriptableObject: only what this game calls.
namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class AudioClip : Object
    {
    }

    // Sound plays nowhere.
    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip) { }
    }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture { get; set; }
    }
}
