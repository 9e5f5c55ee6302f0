// Stand-in for the light XML parser the UI framework reads its layouts with (XMLNode, XMLReader, XMLWriter):
// a tree of tag names, attributes and child elements; text and comments are not kept. XMLReader.read returns a
// document node whose first child is the file's root element.
using System.Collections.Generic;
using System.Text;
using System.Xml;

public class XMLNode
{
	public string tagName;
	public Dictionary<string, string> attributes = new Dictionary<string, string>();
	public List<XMLNode> children = new List<XMLNode>();

	public XMLNode FindChildNode(string name)
	{
		return children.Find(child => child.tagName == name);
	}
}

public class XMLReader
{
	public XMLNode read(string content)
	{
		XmlDocument document = new XmlDocument();
		document.LoadXml(content);
		XMLNode root = new XMLNode();
		root.tagName = "";
		Read(document, root);
		return root;
	}

	static void Read(XmlNode source, XMLNode target)
	{
		foreach (XmlNode child in source.ChildNodes)
		{
			if (child.NodeType != XmlNodeType.Element)
				continue;
			XMLNode node = new XMLNode();
			node.tagName = child.Name;
			foreach (XmlAttribute attribute in child.Attributes)
				node.attributes[attribute.Name] = attribute.Value;
			Read(child, node);
			target.children.Add(node);
		}
	}
}

public class XMLWriter
{
	public string ToString(XMLNode node, int indent)
	{
		StringBuilder text = new StringBuilder();
		Write(text, node, indent);
		return text.ToString();
	}

	static void Write(StringBuilder text, XMLNode node, int indent)
	{
		text.Append('\t', indent).Append('<').Append(node.tagName);
		foreach (KeyValuePair<string, string> attribute in node.attributes)
			text.Append(' ').Append(attribute.Key).Append("=\"").Append(Escape(attribute.Value)).Append('"');
		if (node.children.Count == 0)
		{
			text.Append(" />\n");
			return;
		}
		text.Append(">\n");
		foreach (XMLNode child in node.children)
			Write(text, child, indent + 1);
		text.Append('\t', indent).Append("</").Append(node.tagName).Append(">\n");
	}

	static string Escape(string value)
	{
		return value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
	}
}
