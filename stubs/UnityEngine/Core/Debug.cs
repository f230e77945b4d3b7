// Stand-in for the Unity engine (UnityEngine): Debug, LogType and UnityException. Logs print to the
// console and raise Application.logMessageReceived (and logMessageReceivedThreaded).
using System;
using System.Diagnostics;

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

    public class UnityException : Exception
    {
        public UnityException()
        {
        }

        public UnityException(string message) : base(message)
        {
        }

        public UnityException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public static class Debug
    {
        private static readonly object consoleLock = new object();

        public static bool isDebugBuild
        {
            // Always true in this stub; Unity gives true only in the Editor and in development
            // builds.
            get { return true; }
        }

        public static void Log(object message)
        {
            Write(LogType.Log, Format(message), null);
        }

        /// <summary>
        /// The context object is ignored here and in every other overload that takes one; Unity
        /// uses it to link the message to that object in the Editor.
        /// </summary>
        public static void Log(object message, Object context)
        {
            Write(LogType.Log, Format(message), null);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Write(LogType.Log, string.Format(format, args), null);
        }

        public static void LogFormat(Object context, string format, params object[] args)
        {
            Write(LogType.Log, string.Format(format, args), null);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, Format(message), null);
        }

        public static void LogWarning(object message, Object context)
        {
            Write(LogType.Warning, Format(message), null);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            Write(LogType.Warning, string.Format(format, args), null);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, Format(message), null);
        }

        public static void LogError(object message, Object context)
        {
            Write(LogType.Error, Format(message), null);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            Write(LogType.Error, string.Format(format, args), null);
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }

        public static void LogException(Exception exception, Object context)
        {
            LogException(exception);
        }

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
                Write(LogType.Assert, Format(message), null);
            }
        }

        public static void Assert(bool condition, string message)
        {
            if (!condition)
            {
                Write(LogType.Assert, message, null);
            }
        }

        public static void Assert(bool condition, object message, Object context)
        {
            Assert(condition, message);
        }

        /// <summary>
        /// Does nothing in this stub; Unity pauses the Editor when this is called.
        /// </summary>
        public static void Break()
        {
        }

        private static string Format(object message)
        {
            return message == null ? "Null" : message.ToString();
        }

        private static void Write(LogType type, string condition, string stackTrace)
        {
            if (stackTrace == null)
            {
                stackTrace = new StackTrace(2, false).ToString();
            }
            lock (consoleLock)
            {
                string prefix = type == LogType.Log ? "" : "[" + type + "] ";
                if (type == LogType.Log || type == LogType.Warning)
                {
                    Console.Out.WriteLine(prefix + condition);
                }
                else
                {
                    Console.Error.WriteLine(prefix + condition);
                    if (type == LogType.Exception)
                    {
                        Console.Error.WriteLine(stackTrace);
                    }
                }
            }
            Application.RaiseLog(condition, stackTrace, type);
        }
    }
}
