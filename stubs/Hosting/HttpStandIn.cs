// 外部 HTTP 服务的进程内替代（stubs/Carrier、stubs/17Track、stubs/Marketplace、stubs/BaiduTranslate）的共同部分：在 appSettings 所指的本机地址的端口上以 HttpListener 应答，
// 每个请求在线程池中答复，答复为 JSON，由各替代按请求的路径、表单和正文算出；站点启动时由 Web.config 登记的 HttpModule 启动，测试由测试启动；端口已被占用时不启动。
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json.Linq;

namespace stubs.Hosting
{
    public abstract class HttpStandIn : IHttpModule
    {
        private static readonly HashSet<Type> started = new HashSet<Type>();

        /// <summary>
        /// 服务地址的 appSettings 键
        /// </summary>
        protected abstract string UrlSetting { get; }

        /// <summary>
        /// 答复：path 为去掉首尾 / 的路径，form 为表单提交的值
        /// </summary>
        protected abstract string Answer(string path, NameValueCollection form, string body);

        /// <summary>
        /// 替代的数据目录 stubs/{name}（站点目录为 009_calrivanuiframework/src/calrivan.ui.framework）
        /// </summary>
        protected static string DataDirectory(string name)
        {
            return Path.GetFullPath(Path.Combine(HttpRuntime.AppDomainAppPath, "../../../stubs", name));
        }

        protected static string Error(string message)
        {
            return new JObject(new JProperty("Error", message)).ToString();
        }

        public void Init(HttpApplication context)
        {
            Start();
        }

        public void Dispose()
        {
        }

        public void Start()
        {
            HttpListener listener = new HttpListener();
            lock (started)
            {
                if (started.Contains(GetType()))
                    return;
                listener.Prefixes.Add(new Uri(ConfigurationManager.AppSettings[UrlSetting]).GetLeftPart(UriPartial.Authority) + "/");
                try
                {
                    listener.Start();
                }
                catch (Exception)
                {
                    return;
                }
                started.Add(GetType());
            }
            new Thread(() => Serve(listener)) { IsBackground = true, Name = GetType().Name }.Start();
        }

        private void Serve(HttpListener listener)
        {
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            string body, answer;
            using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            bool isForm = (context.Request.ContentType ?? "").StartsWith("application/x-www-form-urlencoded");
            try
            {
                answer = Answer(context.Request.Url.AbsolutePath.Trim('/'), isForm ? HttpUtility.ParseQueryString(body) : new NameValueCollection(), body);
            }
            catch (Exception ex)
            {
                answer = Error(ex.Message);
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
