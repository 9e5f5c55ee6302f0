using System.Xml;
using UnityEngine;

namespace GalriVo.Utility
{
	public static class AssetHelper
	{
		public delegate void ParseXmlDocDelegate(ref XmlDocument xmlDoc);

		// Loads the XML text asset at path (under Resources) and hands the document to the parser.
		public static void ParseFile(string path, ParseXmlDocDelegate parser)
		{
			TextAsset asset = Resources.Load(path) as TextAsset;
			if (asset == null)
			{
				DebugUtils.LogError("AssetHelper: no XML asset " + path);
				return;
			}
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(asset.text);
			parser(ref xmlDoc);
		}
	}
}
