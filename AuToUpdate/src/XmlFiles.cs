/*
 * An XmlDocument that loads its file in the constructor and adds XPath shortcuts; a missing or
 * malformed file throws there.
 */
using System.Xml;

namespace AuToUpdate
{
    public class XmlFiles : XmlDocument
    {
        private string _xmlFileName;

        public string XmlFileName
        {
            get { return _xmlFileName; }
            set { _xmlFileName = value; }
        }

        public XmlFiles(string xmlFile)
        {
            XmlFileName = xmlFile;
            Load(xmlFile);
        }

        public XmlNode FindNode(string xPath)
        {
            XmlNode node = SelectSingleNode(xPath);
            return node;
        }

        public string GetNodeValue(string xPath)
        {
            XmlNode node = SelectSingleNode(xPath);
            return node.InnerText;
        }

        public XmlNodeList GetNodeList(string xPath)
        {
            // SelectSingleNode returns null when nothing matches, so a path without a match throws
            // NullReferenceException here instead of yielding an empty list.
            XmlNodeList nodeList = SelectSingleNode(xPath).ChildNodes;
            return nodeList;
        }
    }
}
