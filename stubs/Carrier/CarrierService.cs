// 物流商接口的替代（appSettings 的 LogisticServiceUrl 指向它）：按路径中的物流商代码答复，数据取自本目录的 <物流商代码>.json。
//   {代码}/channels（key）：接口凭据正确时答复物流方式 {"Channels":[{"Code","Name","NameEN"}]}
//   WedoExpress/activate（account、password）：账号、密码与数据文件的 Accounts 相符时答复 {"Token":授权码}，授权码由账号和密码算出，之后作为 key
//   {代码}/label（key、channel、country）：面单的渠道名称和收件国家的分区号（没有该国时为 "*" 的）{"ChannelName","PartitionCode"}
// 凭据为数据文件的 Key 或各账号的授权码；出错时答复 {"Error":说明}。
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace stubs.Carrier
{
    public class CarrierService : stubs.Hosting.HttpStandIn
    {
        protected override string UrlSetting
        {
            get { return "LogisticServiceUrl"; }
        }

        private static string Token(string account, string password)
        {
            using (SHA1 sha = SHA1.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(account + ":" + password)).Take(8).Select(b => b.ToString("x2")));
        }

        protected override string Answer(string path, NameValueCollection form, string body)
        {
            string[] parts = path.Split('/');
            string file = Path.Combine(DataDirectory("Carrier"), parts[0] + ".json");
            if (parts.Length != 2 || !File.Exists(file))
                return Error("物流商 " + parts[0] + " 没有此接口");
            JObject data = JObject.Parse(File.ReadAllText(file));
            var accounts = ((JObject)data["Accounts"] ?? new JObject()).Properties();
            if (parts[1] == "activate")
            {
                var account = accounts.FirstOrDefault(a => a.Name == form["account"] && (string)a.Value == form["password"]);
                return account == null ? Error("账号或密码不正确") : new JObject(new JProperty("Token", Token(account.Name, (string)account.Value))).ToString();
            }
            if (form["key"] != (string)data["Key"] && !accounts.Any(a => Token(a.Name, (string)a.Value) == form["key"]))
                return Error("接口凭据不正确");
            if (parts[1] == "channels")
                return new JObject(new JProperty("Channels", data["Channels"])).ToString();
            if (parts[1] != "label")
                return Error("没有此接口");
            JToken channel = data["Channels"].FirstOrDefault(c => (string)c["Code"] == form["channel"]);
            if (channel == null)
                return Error("没有物流渠道 " + form["channel"]);
            JToken partitions = data["Partitions"] ?? new JObject();
            return new JObject(new JProperty("ChannelName", channel["Name"]), new JProperty("PartitionCode", partitions[form["country"] ?? ""] ?? partitions["*"])).ToString();
        }
    }
}
