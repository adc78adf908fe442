// Stand-in for UnityEngine.Debug and UnityEngine.Application (Unity engine).
using System;
using System.Linq;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    /// <summary>
    /// Writes the log to the standard error stream and hands each message to
    /// <see cref="Application.logMessageReceived"/>.
    /// </summary>
    public static class Debug
    {
        /// <summary>
        /// Always true in this stub, while Unity gives false in a release player build.
        /// </summary>
        public static bool isDebugBuild => true;

        public static void Log(object message) => Write(LogType.Log, message, null);

        public static void Log(object message, Object context) => Write(LogType.Log, message, null);

        public static void LogWarning(object message) => Write(LogType.Warning, message, null);

        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, null);

        public static void LogError(object message) => Write(LogType.Error, message, null);

        public static void LogError(object message, Object context) => Write(LogType.Error, message, null);

        public static void LogException(Exception exception) => Write(LogType.Exception, $"{exception.GetType().Name}: {exception.Message}", exception.StackTrace);

        public static void LogException(Exception exception, Object context) => LogException(exception);

        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));

        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));

        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));

        public static void Assert(bool condition)
        {
            if (!condition)
            {
                Write(LogType.Assert, "Assertion failed", null);
            }
        }

        public static void Assert(bool condition, object message)
        {
            if (!condition)
            {
                Write(LogType.Assert, message, null);
            }
        }

        /// <summary>
        /// Draws nothing in this stub, unlike Unity, which draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 direction, Color color = default, float duration = 0f)
        {
        }

        private static void Write(LogType type, object message, string stackTrace)
        {
            string text = message?.ToString() ?? "Null";
            // Plain Log messages reach the error stream only when VerboseLog is set, while Unity
            // logs them all; the callback below still gets every message.
            if (type != LogType.Log || Application.VerboseLog)
            {
                Console.Error.WriteLine($"[{type}] {text}");
                if (type == LogType.Exception && stackTrace != null)
                {
                    Console.Error.WriteLine("    " + string.Join(Environment.NewLine + "    ", stackTrace.Split('\n', StringSplitOptions.TrimEntries).Take(4)));
                }
            }
            Application.RaiseLog(text, stackTrace ?? string.Empty, type);
        }
    }

    public enum RuntimePlatform
    {
        WindowsPlayer = 2,
        LinuxPlayer = 13
    }

    /// <summary>
    /// The running player: always playing, on a desktop platform, with a folder for its files.
    /// </summary>
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static event Action quitting;

        /// <summary>
        /// Whether plain log messages are written out too; warnings and errors always are.
        /// </summary>
        public static bool VerboseLog { get; set; }

        public static bool isPlaying => true;

        public static bool isEditor => false;

        public static bool isFocused => true;

        public static bool runInBackground { get; set; }

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// Fixed to LinuxPlayer here, whatever the host system, unlike Unity, which reports the
        /// platform it runs on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

        public static string version => "1.0";

        public static string persistentDataPath { get; set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "pc-player");

        public static string dataPath => AppContext.BaseDirectory;

        public static string streamingAssetsPath => System.IO.Path.Combine(dataPath, "StreamingAssets");

        /// <summary>
        /// The last address asked to open; the stand-in has no browser.
        /// </summary>
        public static string LastOpenedUrl { get; private set; }

        public static bool IsQuitting { get; private set; }

        public static void OpenURL(string url) => LastOpenedUrl = url;

        public static void Quit()
        {
            IsQuitting = true;
            quitting?.Invoke();
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
    }
}
