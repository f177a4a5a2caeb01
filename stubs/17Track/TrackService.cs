// 17track 包裹跟踪接口 gettrackinfo 的替代（appSettings 的 17TrackUrl 指向它）：请求正文为 [{"number":跟踪号},...]，
// 有本目录 tracks.json 中记录的跟踪号答复其物流事件（accepted），其余答复查询不到（rejected），格式同 _17TrackBiz 所读：
// {"code":0,"data":{"accepted":[{"number","track":{"e":状态,"z1":[{"a":时间,"c":地点,"z":内容}],"z2":[...]}}],"rejected":[{"number","error":{"code","message"}}]}}
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace stubs._17Track
{
    public class TrackService : stubs.Hosting.HttpStandIn
    {
        protected override string UrlSetting
        {
            get { return "17TrackUrl"; }
        }

        /// <summary>
        /// No 17token header is checked here, while the real service rejects requests without a
        /// valid one.
        /// </summary>
        protected override string Answer(string path, NameValueCollection form, string body)
        {
            if (path != "track/v1/gettrackinfo")
                return Error("没有此接口");
            JObject tracks = JObject.Parse(File.ReadAllText(Path.Combine(DataDirectory("17Track"), "tracks.json")));
            var numbers = JArray.Parse(body).Select(n => (string)n["number"]).ToList();
            var accepted = numbers.Where(n => tracks[n] != null).Select(n => new JObject(new JProperty("number", n), new JProperty("track", tracks[n])));
            var rejected = numbers.Where(n => tracks[n] == null).Select(n => new JObject(new JProperty("number", n),
                new JProperty("error", new JObject(new JProperty("code", -18019909), new JProperty("message", "No tracking information at this time.")))));
            return new JObject(new JProperty("code", 0), new JProperty("data", new JObject(new JProperty("accepted", new JArray(accepted)), new JProperty("rejected", new JArray(rejected))))).ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}
