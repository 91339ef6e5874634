// Stand-in for the Unity engine (UnityEngine): Debug (log lines go to standard output). Not the real engine.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        static string Text(object message) { return message == null ? "Null" : message.ToString(); }

        public static void Log(object message) { Console.WriteLine(Text(message)); }
        public static void LogError(object message) { Console.WriteLine(Text(message)); }

        // An exception thrown by a script callback: the engine logs it and goes on.
        public static void LogException(Exception exception)
        {
            string where = "";
            if (exception.StackTrace != null)
            {
                string[] lines = exception.StackTrace.Split('\n');
                if (lines.Length > 0) where = " (" + lines[0].Trim() + ")";
            }
            Console.WriteLine(exception.GetType().Name + ": " + exception.Message + where);
        }
    }
}
