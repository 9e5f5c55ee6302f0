/*
 * Looks up an animatable object by name and returns it untyped.
 */
namespace GalriVo.UIFramework
{
	public interface AnimateObjectFinderInterface
	{
		object GetAnimateObjectByName( string name );
	}
}
