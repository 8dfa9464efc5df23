using System.Collections;
using System.Text;
using System.Xml;

/// <summary>
/// One element of a parsed XML text. Each child element name maps to an XMLNodeList of its elements in
/// document order, "@name" to an attribute value and "_text" to the element's own text. Paths alternate
/// names and indexes: "Root>0>Client>0>Status>0>_text".
/// </summary>
public class XMLNode : Hashtable
{
    /// <summary>
    /// The string at the path, or null when any step is missing.
    /// </summary>
    public string GetValue(string path)
    {
        object current = this;
        foreach (string step in path.Split('>'))
        {
            XMLNode node = current as XMLNode;
            XMLNodeList list = current as XMLNodeList;
            int index;
            if (node != null && node.ContainsKey(step))
            {
                current = node[step];
            }
            else if (list != null && int.TryParse(step, out index) && index >= 0 && index < list.Count)
            {
                current = list[index];
            }
            else
            {
                return null;
            }
        }
        return current as string;
    }
}

/// <summary>
/// Turns XML text into an XMLNode tree whose root holds the document element under its name.
/// </summary>
public class XMLParserd
{
    /// <summary>
    /// Text that is not well-formed XML gives an empty root, so every GetValue on it is null.
    /// </summary>
    public XMLNode Parse(string content)
    {
        XMLNode root = new XMLNode();
        XmlDocument doc = new XmlDocument();
        try
        {
            doc.LoadXml(content);
        }
        catch (XmlException)
        {
            return root;
        }
        AddElement(root, doc.DocumentElement);
        return root;
    }

    void AddElement(XMLNode parent, XmlElement element)
    {
        XMLNode node = new XMLNode();
        foreach (XmlAttribute attribute in element.Attributes)
        {
            node["@" + attribute.Name] = attribute.Value;
        }
        StringBuilder text = new StringBuilder();
        foreach (XmlNode child in element.ChildNodes)
        {
            if (child is XmlElement)
            {
                AddElement(node, (XmlElement)child);
            }
            else if (child is XmlCharacterData && !(child is XmlComment))
            {
                text.Append(child.Value);
            }
        }
        if (text.ToString().Trim().Length > 0)
        {
            node["_text"] = text.ToString();
        }
        if (!parent.ContainsKey(element.Name))
        {
            parent[element.Name] = new XMLNodeList();
        }
        ((XMLNodeList)parent[element.Name]).Push(node);
    }
}
