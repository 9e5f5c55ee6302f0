/*
 * Implementers return a clone of themselves as a UIObject.
 */
namespace GalriVo.UIFramework
{
	public interface UICloneable {
		UIObject Clone();
	}
}
