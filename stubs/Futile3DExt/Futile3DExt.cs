// Stand-in for the Futile3DExt library: the game only imports its namespace.
namespace Futile3DExt
{
	internal class Placeholder
	{
	}
}
