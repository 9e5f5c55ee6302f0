// Stand-in for the FutileParticle library: the game only imports its namespace.
namespace FutileParticle
{
	internal class Placeholder
	{
	}
}
