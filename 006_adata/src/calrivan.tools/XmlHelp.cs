/*
 * Static helpers that turn typed objects into XML files and back with XmlSerializer, and read
 * nodes from an XmlDocument by XPath. SerializeToXml and DeserializeFromXml each build their own
 * serializer for T, so an object written by one can be read back by the other through the same
 * path. GetXmlNodes and GetXmlNodeInfo can be chained: select nodes first, then read each one as
 * markup or as text.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace calrivan.tools
{
    public class XmlHelp
    {
        /// <summary>
        /// 对象转成XML文档并保存
        /// </summary>
        public static void SerializeToXml<T>(string filePath, T obj)
        {
            try
            {
                // StreamWriter creates the file or overwrites it, and the using block closes it
                // even when serialization throws.
                using (StreamWriter stream = new StreamWriter(filePath))
                {
                    XmlSerializerNamespaces xsn = new XmlSerializerNamespaces();
                    // Mapping the empty prefix to the empty namespace makes the serializer leave
                    // out the xsi and xsd namespace declarations on the root element.
                    xsn.Add("", "");
                    XmlSerializer xs = new XmlSerializer(typeof(T));
                    xs.Serialize(stream, obj, xsn);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// XML反序列化数据
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static T DeserializeFromXml<T>(string filePath)
        {
            T ret = default(T);
            try
            {
                // A missing file throws here, and the catch below turns that into default(T), as
                // it does any read or parse error, so failure and an empty result look the same to
                // the caller.
                if (!File.Exists(filePath))
                    throw new ArgumentNullException(filePath + " not Exists");
                using (StreamReader stream = new StreamReader(filePath))
                {
                    XmlSerializer xs = new XmlSerializer(typeof(T));
                    ret = (T)xs.Deserialize(stream);
                }
                return ret;
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        /// <summary>
        /// 根据xpath查找对应的节点
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="xpathExpr"></param>
        /// <returns></returns>
        public static XmlNodeList GetXmlNodes(XmlDocument xmlDoc, string xpathExpr)
        {
            // A null document returns null rather than an empty list, so callers must check before
            // iterating.
            if (xmlDoc == null)
                return null;
            return xmlDoc.SelectNodes(xpathExpr);
        }

        /// <summary>
        /// 取得xml数据源
        /// </summary>
        /// <param name="node"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string GetXmlNodeInfo(XmlNode node, string type = "xml")
        {
            if (node == null)
                return "Empty node or error node";

            string info = null;
            // Only "text" returns InnerText; any other value, including the default "xml", returns
            // the node's inner markup.
            switch (type)
            {
                case "text":
                    info = node.InnerText;
                    break;
                default:
                    info = node.InnerXml;
                    break;
            }
            return info;
        }
    }

}
