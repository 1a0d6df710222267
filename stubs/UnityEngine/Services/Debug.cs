// Stand-in for Unity's UnityEngine.Debug and LogType (engine stand-in): real logging to standard output and to the registered log callbacks; drawing does nothing.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Log calls turn the message into text, print it with a type prefix to standard output under a
    /// lock, and pass it with a stack trace to Application's dispatch. Break and the draw calls do
    /// nothing.
    /// </summary>
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public sealed class Debug
    {
        static readonly object s_Lock = new object();
        [ThreadStatic] static bool t_InCallback;

        public static bool isDebugBuild { get { return StandInSettings.IsDebugBuild; } }

        public static void Log(object message) { Write(LogType.Log, message, null); }
        /// <summary>
        /// The context object is ignored here, while Unity uses it to highlight that object in the
        /// Editor console.
        /// </summary>
        public static void Log(object message, Object context) { Write(LogType.Log, message, null); }
        public static void LogWarning(object message) { Write(LogType.Warning, message, null); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message, null); }
        public static void LogError(object message) { Write(LogType.Error, message, null); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message, null); }
        public static void LogException(Exception exception) { LogException(exception, null); }
        public static void LogException(Exception exception, Object context)
        {
            string text = exception == null ? "Null" : exception.GetType().FullName + ": " + exception.Message;
            Write(LogType.Exception, text, exception != null ? exception.StackTrace : null);
        }

        /// <summary>
        /// Does nothing in this stub, while Unity pauses the Editor.
        /// </summary>
        public static void Break() { }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }

        static void Write(LogType type, object message, string stackTrace)
        {
            string condition = message == null ? "Null" : message.ToString();
            if (stackTrace == null)
                stackTrace = type == LogType.Log || type == LogType.Warning ? "" : new System.Diagnostics.StackTrace(2, false).ToString();
            lock (s_Lock)
            {
                switch (type)
                {
                    case LogType.Warning: Console.Out.WriteLine("Warning: " + condition); break;
                    case LogType.Error: Console.Out.WriteLine("Error: " + condition); break;
                    case LogType.Assert: Console.Out.WriteLine("Assert: " + condition); break;
                    case LogType.Exception: Console.Out.WriteLine("Exception: " + condition); break;
                    default: Console.Out.WriteLine(condition); break;
                }
                Console.Out.Flush();
            }
            Application.StandInDispatchLog(condition, stackTrace, type);
        }

        // Runs a log callback without letting it re-enter itself through Debug.Log.
        internal static void CallHandler(Application.LogCallback handler, string condition, string stackTrace, LogType type)
        {
            if (handler == null || t_InCallback) return;
            t_InCallback = true;
            try { handler(condition, stackTrace, type); }
            catch (Exception e) { Console.Error.WriteLine("Exception in log callback: " + e); }
            finally { t_InCallback = false; }
        }
    }
}
