// Stand-in for Unity's UnityEngine.Resources: loads sprites, text assets and audio clips from a "Resources" folder on disk.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            string name = Path.GetFileName(path);
            if (typeof(T) == typeof(Sprite))
            {
                if (!File.Exists(file + ".png")) return null;
                var header = new byte[24];
                using (var stream = File.OpenRead(file + ".png")) stream.ReadExactly(header);
                int w = ReadBigEndian(header, 16), h = ReadBigEndian(header, 20);
                // Only the PNG header's width and height are read, and the texture's pixels stay
                // default, unlike Unity, which loads the image.
                var sprite = Sprite.Create(new Texture2D(w, h), new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f));
                sprite.name = name;
                return sprite as T;
            }
            if (typeof(T) == typeof(TextAsset))
                return File.Exists(file + ".tsv") ? new TextAsset(File.ReadAllText(file + ".tsv")) { name = name } as T : null;
            if (typeof(T) == typeof(AudioClip))
                return File.Exists(file + ".wav") || File.Exists(file + ".ogg") ? new AudioClip { name = name } as T : null;
            return null;
        }

        static int ReadBigEndian(byte[] bytes, int offset) => bytes[offset] << 24 | bytes[offset + 1] << 16 | bytes[offset + 2] << 8 | bytes[offset + 3];
    }
}
