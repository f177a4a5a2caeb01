/*
 * Reads and writes a small XML file of label coordinates. The Template root holds Name and
 * TextSize attributes, and Param children hold Code, X and Y. CreateXmlFile starts an empty
 * template. AddChildNode parses "code:param_x_y*..." text, sets the root attributes and appends
 * one Param per item. DelteChildNode removes all Params, so it is the way to replace a set rather
 * than add to it. ReadXml turns the Params back into comma-terminated JSON.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace calrivan.tools
{
    /// <summary>
    /// 物流面单模板的坐标文件：根节点 Template（Name 为模板代码，TextSize 为字号），
    /// 每个参数一个 Param 节点（Code 为面单参数代码，X、Y 为在背景图上的位置）
    /// </summary>
    public static class XmlHelper
    {
        /// <summary>
        /// 读取坐标："模板代码:" 后接各参数的 JSON 对象，每个后跟一个逗号；没有参数时为 "null,"
        /// </summary>
        public static string ReadXml(string path)
        {
            XElement root = XDocument.Load(path).Root;
            // Each Param becomes compact JSON followed by a comma. A missing attribute becomes a
            // JSON null.
            var items = root.Elements("Param").Select(p => new JObject(new JProperty("ParamCode", (string)p.Attribute("Code")),
                new JProperty("X", (string)p.Attribute("X")), new JProperty("Y", (string)p.Attribute("Y"))).ToString(Newtonsoft.Json.Formatting.None) + ",");
            string coords = string.Concat(items);
            // For example, one Param a/10/20 under Name "T1" gives
            // T1:{"ParamCode":"a","X":"10","Y":"20"},. With no Params, the result is T1:null,.
            return (string)root.Attribute("Name") + ":" + (coords == "" ? "null," : coords);
        }

        /// <summary>
        /// 读取字号，文件不存在时为空
        /// </summary>
        public static string ReadXmlTextSize(string path)
        {
            // The ?? applies inside the true branch, so an existing file without a TextSize
            // attribute also gives "".
            return File.Exists(path) ? (string)XDocument.Load(path).Root.Attribute("TextSize") ?? "" : "";
        }

        public static void CreateXmlFile(string path)
        {
            // Overwrites any existing file with an empty Template root.
            new XDocument(new XElement("Template")).Save(path);
        }

        /// <summary>
        /// 写入坐标：coords 为 "模板代码:参数代码_x_y*参数代码_x_y..."
        /// </summary>
        public static void AddChildNode(string path, string coords, string textSize)
        {
            XDocument doc = XDocument.Load(path);
            coords = coords ?? "";
            int colon = coords.IndexOf(':');
            // Without a colon, Name becomes "" and the whole string is read as items, because
            // Substring(0) is the full text.
            doc.Root.SetAttributeValue("Name", colon < 0 ? "" : coords.Substring(0, colon));
            // A null textSize removes the attribute, since SetAttributeValue deletes on null.
            doc.Root.SetAttributeValue("TextSize", textSize);
            foreach (string item in coords.Substring(colon + 1).Split('*'))
            {
                // The last two underscores split each item, so the code may itself contain
                // underscores. For example, "a_b_10_20" gives Code "a_b", X "10", Y "20".
                int y = item.LastIndexOf('_'), x = y < 0 ? -1 : item.LastIndexOf('_', y - 1);
                // Items with fewer than two underscores or an empty code, such as "a_1", "_1_2" or
                // the empty item after a trailing '*', are skipped.
                if (x > 0)
                    doc.Root.Add(new XElement("Param", new XAttribute("Code", item.Substring(0, x)),
                        new XAttribute("X", item.Substring(x + 1, y - x - 1)), new XAttribute("Y", item.Substring(y + 1))));
            }
            doc.Save(path);
        }

        /// <summary>
        /// 删除全部参数节点
        /// </summary>
        public static bool DelteChildNode(string path)
        {
            XDocument doc = XDocument.Load(path);
            doc.Root.Elements("Param").Remove();
            doc.Save(path);
            // Always returns true; load or save failures surface as exceptions.
            return true;
        }
    }
}
