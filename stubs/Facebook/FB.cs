// Stand-in for the Facebook SDK's FB and its MiniJSON Json: no one is logged in (FB.UserId is empty); Json.Serialize
// writes JSON through Newtonsoft.Json. The game calls Json.Serialize from namespace GalriVo and imports a namespace
// named Json elsewhere, and a global class and namespace can't share a name: so the class stands in GalriVo.
using Newtonsoft.Json;

public static class FB
{
	public static string UserId { get { return ""; } }
}

namespace GalriVo
{
	public static class Json
	{
		public static string Serialize(object obj)
		{
			return JsonConvert.SerializeObject(obj);
		}
	}
}

namespace Json
{
	// The game only imports this namespace.
	internal class Placeholder
	{
	}
}
