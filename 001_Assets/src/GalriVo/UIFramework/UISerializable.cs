/*
 * Both methods take an XML node plus an isSaving flag and return a bool.
 */
namespace GalriVo.UIFramework
{
	public interface UISerializable {
		bool Serialize(XMLNode node, bool isSaving);
		bool Publish(XMLNode node, bool isSaving);
	}
}
