/*
 * Builds print parameters for particular carrier labels. GetYANWENParam reads the recipient
 * country from the parameter table, asks the carrier label service for a channel name and
 * partition code, and appends both as new rows. CreateCode turns a code string into an inline
 * Code128 barcode image tag for label HTML.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using calrivan.tools;
using Newtonsoft.Json.Linq;

namespace calrivan.model.erp
{
    /// <summary>
    /// 个别物流商面单的专用参数
    /// </summary>
    public class SomeLogisticPrintParamBiz
    {
        /// <summary>
        /// 燕文面单：由燕文的面单接口（凭据 LogisticColumn6）按渠道和收件国家取得渠道名称、分区号，加为参数 YANWENChannelName、YANWENPartitionCode
        /// </summary>
        public static DataTable GetYANWENParam(DataTable data, string logisticCode, string logisticModeCode, string logisticColumn6)
        {
            // The country is found by its ParamCode. If there is no such row, an empty country is
            // sent instead of throwing.
            DataRow country = data.AsEnumerable().FirstOrDefault(r => r.Field<string>("ParamCode") == "RecipientCountry");
            JObject answer = LogisticBiz.CallLogisticService(logisticCode + "/label", new NameValueCollection
            {
                { "key", logisticColumn6 }, { "channel", logisticModeCode }, { "country", country == null ? "" : country.Field<string>("ParamName") }
            });
            // When the answer has an "Error" value, that text goes into both parameters in place
            // of the channel name and partition code, so the printed label shows the error.
            data.Rows.Add("YANWENChannelName", (string)(answer["Error"] ?? answer["ChannelName"]));
            data.Rows.Add("YANWENPartitionCode", (string)(answer["Error"] ?? answer["PartitionCode"]));
            return data;
        }

        /// <summary>
        /// 条形码图片（Code128）的 img 标签
        /// </summary>
        public static string CreateCode(string code)
        {
            // A null or empty code produces no tag at all.
            if (string.IsNullOrEmpty(code))
                return "";
            using (Bitmap image = new Code128Helper { ValueFont = new Font("宋体", 20) }.GetCodeImage(code, Code128Helper.Encode.Code128))
            using (MemoryStream stream = new MemoryStream())
            {
                // The JPEG bytes are embedded as a base64 data URI, so the label needs no separate
                // image file. The using blocks dispose both the bitmap and the stream.
                image.Save(stream, ImageFormat.Jpeg);
                return "<img src='data:image/jpeg;base64," + Convert.ToBase64String(stream.ToArray()) + "'>";
            }
        }
    }
}
