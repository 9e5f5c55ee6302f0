// Stand-in for HOTween: the game only imports its namespaces.
namespace Holoville.HOTween
{
	internal class Placeholder
	{
	}
}

namespace Holoville.HOTween.Core
{
	internal class Placeholder
	{
	}
}

namespace Holoville.HOTween.Plugins
{
	internal class Placeholder
	{
	}
}
