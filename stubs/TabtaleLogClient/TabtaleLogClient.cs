// Stand-in for the TabtaleLogClient library: the game only imports its namespace.
namespace TabtaleLogClient
{
	internal class Placeholder
	{
	}
}
