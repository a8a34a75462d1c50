/*
 * Reads values from XML nodes. Text is taken only from a node whose sole child is a text node, and
 * numbers are parsed with thrts.NFISetting.NFI. Anything missing or unparseable falls back to an
 * empty string or zero instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Globalization;

public static class XmlDocumentExtensions
{
    public static string GetText(this XmlNode xmlnode)
    {
        // A node with mixed children, such as a comment beside the text, or with a CDATA child,
        // yields an empty string.
        if (xmlnode.ChildNodes.Count == 1 && xmlnode.ChildNodes[0] is XmlText)
            return xmlnode.ChildNodes[0].Value;
        return String.Empty;
    }

    public static int GetTextAsInt(this XmlNode xmlnode)
    {
        int ret = 0;
        // TryParse leaves ret at 0 on failure, so "abc" reads as 0.
        if (xmlnode.ChildNodes.Count == 1 && xmlnode.ChildNodes[0] is XmlText)
            Int32.TryParse(xmlnode.ChildNodes[0].Value, NumberStyles.Integer, thrts.NFISetting.NFI, out ret);
        return ret;
    }

    public static float GetTextAsFloat(this XmlNode xmlnode)
    {
        float ret = 0;
        if (xmlnode.ChildNodes.Count == 1 && xmlnode.ChildNodes[0] is XmlText)
            Single.TryParse(xmlnode.ChildNodes[0].Value, NumberStyles.Float, thrts.NFISetting.NFI, out ret);
        return ret;

    }

    public static string GetText(this XmlNode xmlnode, string localname) {
        // The indexer returns the first child element with that name; when there is none, the
        // empty default is returned.
        XmlElement element = xmlnode[localname];
        if (element == null)
            return String.Empty;
        return element.GetText();
    }

    public static int GetTextAsInt(this XmlNode xmlnode, string localname)
    {
        XmlElement element = xmlnode[localname];
        if (element == null)
            return 0;
        return element.GetTextAsInt();
    }

    public static float GetTextAsFloat(this XmlNode xmlnode, string localname)
    {
        XmlElement element = xmlnode[localname];
        if (element == null)
            return 0;
        return element.GetTextAsFloat();
    }


    public static XmlElement[] GetElements(this XmlNode xmlnode, string localname)
    {
        var list = new List<XmlElement>();
        for (int i = 0; i < xmlnode.ChildNodes.Count; i++)
        {
            // Matches LocalName, so prefixed elements are included, unlike the indexer, which
            // matches the qualified name.
            if (xmlnode.ChildNodes[i].LocalName == localname && xmlnode.ChildNodes[i] is XmlElement)
                list.Add((XmlElement)xmlnode.ChildNodes[i]);
        }
        return list.ToArray();
    }

    /// <summary>
    /// Returns true whenever the element exists, even if its text is empty or does not parse, and
    /// then overwrites ret. A missing element leaves ret unchanged.
    /// </summary>
    public static bool TryGet(this XmlNode xmlnode, string localname, ref string ret)
    {
        XmlElement element = xmlnode[localname];
        if (element == null)
            return false;
        ret = element.GetText();
        return true;
    }

    public static bool TryGet(this XmlNode xmlnode, string localname, ref int ret)
    {
        XmlElement element = xmlnode[localname];
        if (element == null)
            return false;
        ret = element.GetTextAsInt();
        return true;
    }

    public static bool TryGet(this XmlNode xmlnode, string localname, ref float ret)
    {
        XmlElement element = xmlnode[localname];
        if (element == null)
            return false;
        ret = element.GetTextAsFloat();
        return true;
    }
}
