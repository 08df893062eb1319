// Stand-in for Unity's API (log, time, application, text assets, fonts), written from the
// project's call sites.
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        private static void Write(LogType type, object message)
        {
            var text = message?.ToString() ?? "Null";
            Console.Error.WriteLine(type == LogType.Log ? text : $"[{type}] {text}");
            Application.RaiseLog(text, type);
        }

        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void RaiseLog(string text, LogType type) => logMessageReceived?.Invoke(text, "", type);

        /// <summary>The project's Assets folder; the editor runs with the project folder as working directory.</summary>
        public static string dataPath => Path.Combine(Directory.GetCurrentDirectory(), "Assets").Replace('\\', '/');

        /// <summary>Set by the host while it plays frames.</summary>
        public static bool isPlaying { get; set; }
    }

    public static class Time
    {
        /// <summary>Set by the host for each frame it plays.</summary>
        public static float deltaTime { get; set; } = 1f / 60f;
    }

    public class TextAsset : Object
    {
        private readonly string _text;
        public TextAsset(string text) { _text = text ?? ""; }
        public string text => _text;
    }

    /// <summary>Waits until the predicate holds; the editor asks again each frame.</summary>
    public sealed class WaitUntil : IEnumerator
    {
        private readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) { _predicate = predicate; }
        public object Current => null;
        public bool MoveNext() => !_predicate();
        public void Reset() { }
    }

    public enum TextAnchor
    {
        UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight
    }

    /// <summary>One glyph of a font, in pixels of its atlas.</summary>
    public struct CharacterInfo
    {
        public int minX, maxX, minY, maxY, advance;
        public Vector2 uvTopLeft, uvTopRight, uvBottomLeft, uvBottomRight;
    }

    /// <summary>A plain font: every character is a box half as wide as the font size.</summary>
    public class Font : Object
    {
        private int _size;
        public Material material { get; } = new Material(Shader.Find("GUI/Text Shader"));

        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font { name = fontname, _size = size };

        public void RequestCharactersInTexture(string characters) { }

        public bool GetCharacterInfo(char ch, out CharacterInfo info)
        {
            var w = _size / 2;
            info = new CharacterInfo
            {
                minX = 0, maxX = w, minY = 0, maxY = _size, advance = w,
                uvTopLeft = new Vector2(0, 1), uvTopRight = new Vector2(1, 1), uvBottomLeft = new Vector2(0, 0), uvBottomRight = new Vector2(1, 0)
            };
            return !char.IsControl(ch);
        }
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler { }
}
