// 百度翻译接口（openapi.baidu.com/public/2.0/bmt/translate）的替代：站点启动时（Web.config 登记的 HttpModule）在 appSettings 的
// BaiduTranslateUrl 所在的地址上起一个进程内的 HTTP 服务，测试由 ErpMarketTests 启动。按表单的 q、from、to 应答百度的 JSON
// （{"from","to","trans_result":[{"src","dst"}]}，q 的每一行一项；出错时 error_code、error_msg）。
// 不是真的翻译：按本目录的词表 glossary.txt（中文、英文以 Tab 分隔，编译为程序集资源）替换整句或其中的词组，其余原样返回。
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace stubs.BaiduTranslate
{
    public class BaiduTranslateServer : stubs.Hosting.HttpStandIn
    {
        private static readonly List<string[]> glossary = Glossary();

        private static List<string[]> Glossary()
        {
            using (var reader = new StreamReader(typeof(BaiduTranslateServer).Assembly.GetManifestResourceStream("BaiduTranslate.glossary.txt"), Encoding.UTF8))
                return reader.ReadToEnd().Split('\n').Where(l => l.Contains("\t")).Select(l => l.TrimEnd('\r').Split('\t')).ToList();
        }

        protected override string UrlSetting
        {
            get { return "BaiduTranslateUrl"; }
        }

        protected override string Answer(string path, NameValueCollection form, string body)
        {
            // Only q, from and to are read; the credentials Baidu requires are never checked.
            return Translate(form["q"], form["from"], form["to"]).ToString();
        }

        /// <summary>
        /// 翻译 q 的每一行：zh→en、en→zh（from 可为 auto，按是否含汉字判断）
        /// </summary>
        public static JObject Translate(string q, string from, string to)
        {
            string[] languages = { "auto", "zh", "en" };
            // Only zh and en are accepted here; the real service supports many other languages.
            if (string.IsNullOrWhiteSpace(q) || !languages.Contains(from) || !languages.Contains(to) || to == "auto")
                return new JObject { { "error_code", "52001" }, { "error_msg", "PARAM_FROM_TO_OR_Q_EMPTY" } };
            if (from == "auto")
                from = Regex.IsMatch(q, @"\p{IsCJKUnifiedIdeographs}") ? "zh" : "en";
            int source = from == "zh" ? 0 : 1, target = to == "zh" ? 0 : 1;
            var result = new JArray();
            foreach (string line in q.Replace("\r", "").Split('\n'))
            {
                string dst = line;
                foreach (string[] entry in glossary.OrderByDescending(e => e[source].Length))
                    dst = Regex.Replace(dst, Regex.Escape(entry[source]), entry[target], RegexOptions.IgnoreCase);
                result.Add(new JObject { { "src", line }, { "dst", dst } });
            }
            return new JObject { { "from", from }, { "to", to }, { "trans_result", result } };
        }
    }
}
