// Stand-in for Prime31's MiniJsonExtensions, Prime31.Utils and the P31RestKit namespace: JSON text from
// dictionaries (through Newtonsoft.Json) and objects written to the log.
using System.Collections;
using Newtonsoft.Json;

public static class MiniJsonExtensions
{
	public static string toJson(this IDictionary obj)
	{
		return JsonConvert.SerializeObject(obj);
	}
}

namespace Prime31
{
	public static class Utils
	{
		public static void logObject(object obj)
		{
			UnityEngine.Debug.Log(JsonConvert.SerializeObject(obj, Formatting.Indented));
		}
	}
}

namespace P31RestKit
{
	// The game only imports this namespace.
	internal class Placeholder
	{
	}
}
