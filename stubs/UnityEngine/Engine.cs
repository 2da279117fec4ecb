// Stand-in for the rest of the Unity engine that the plug-in and the example host call: Time,
// Screen, Cursor, Input, textures, sprites and audio. The host advances Time.time, fills
// Input.keysDown for one frame, and reads and clears AudioSource.played; nothing is played for real.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; set; }
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible { get; set; }
        public static CursorLockMode lockState { get; set; }
    }

    public enum KeyCode { None, Escape, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12 }

    public static class Input
    {
        /// <summary>The keys pressed on this frame.</summary>
        public static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public static Texture2D whiteTexture { get; } = new Texture2D(4, 4);
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect textureRect { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, textureRect = rect };
    }

    public class AudioClip : Object
    {
        float[] data;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, data = new float[lengthSamples * channels] };

        public bool SetData(float[] samples, int offsetSamples)
        {
            System.Array.Copy(samples, 0, data, offsetSamples, System.Math.Min(samples.Length, data.Length - offsetSamples));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        /// <summary>Each clip played, as its name and volume, in order.</summary>
        public static readonly List<string> played = new List<string>();
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public void PlayOneShot(AudioClip clip, float volumeScale) => played.Add(clip.name + " (" + volumeScale.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + ")");
    }
}
