// Stand-in for Unity's UnityEngine.Debug: the game's log lines go to standard error.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		// Where the log goes; the player may point it elsewhere or at nothing.
		public static Action<string> output = line => Console.Error.WriteLine(line);

		public static void Log(object message) { Write("", message); }
		public static void LogWarning(object message) { Write("Warning: ", message); }
		public static void LogError(object message) { Write("Error: ", message); }
		public static void LogException(Exception exception) { Write("Exception: ", exception); }

		static void Write(string kind, object message)
		{
			if (output != null)
				output(kind + (message == null ? "Null" : message.ToString()));
		}
	}
}
