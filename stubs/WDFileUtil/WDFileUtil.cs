// Stand-in for the WDFileUtil library: the game only imports its namespace.
namespace WDFileUtil
{
	internal class Placeholder
	{
	}
}
