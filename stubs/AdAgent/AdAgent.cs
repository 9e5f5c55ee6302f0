// Stand-in for the AdAgent library: the game only imports its namespace.
namespace AdAgent
{
	internal class Placeholder
	{
	}
}
