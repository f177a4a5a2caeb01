// SMTP 服务器的替代：EmailHelper.SendMail（006）以 SmtpDeliveryMethod.Network 连接设置 EmailSetting/ServerName 的 25 端口，
// Mono 的 SmtpClient 又不读 system.net/mailSettings，所以本机 127.0.0.1:25 上由这个进程内的小服务器应答：
// EHLO/HELO、AUTH（不核对账号）、MAIL FROM、RCPT TO、DATA、RSET、NOOP、QUIT，每封邮件存为 App_Data/mail/*.eml。
// 站点启动时由 Web.config 登记的 HttpModule 启动（Mono 只执行一个程序集的第一个 PreApplicationStartMethod，
// 已由 stubs/Hosting 使用），测试由 TestSite 启动；端口已被占用时不启动，也不报错。
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

namespace stubs.SmtpServer
{
    public class SmtpServer : IHttpModule
    {
        private static TcpListener listener;

        public void Init(HttpApplication context)
        {
            Start();
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// 邮件保存目录：AppDomain 的 DataDirectory（ASP.NET 中即 ~/App_Data）下的 mail
        /// </summary>
        public static string MailDirectory
        {
            get { return Path.Combine(stubs.SqlServer.SqlServerConnection.DataDirectory, "mail"); }
        }

        public static void Start()
        {
            lock (typeof(SmtpServer))
            {
                if (listener != null)
                    return;
                try
                {
                    var l = new TcpListener(IPAddress.Loopback, 25);
                    l.Start();
                    listener = l;
                }
                catch (SocketException)
                {
                    return;
                }
            }
            new Thread(Accept) { IsBackground = true, Name = "SmtpServer" }.Start();
        }

        private static void Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (var stream = client.GetStream())
                {
                    var reader = new StreamReader(stream, new UTF8Encoding(false));
                    var writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true };
                    writer.WriteLine("220 127.0.0.1 SMTP stand-in ready");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Only the first four characters pick the command, so a longer verb such
                        // as STARTTLS is read as STAR and answered with 502.
                        string command = line.Length < 4 ? line.ToUpperInvariant() : line.Substring(0, 4).ToUpperInvariant();
                        switch (command)
                        {
                            case "EHLO":
                                writer.WriteLine("250-127.0.0.1");
                                writer.WriteLine("250 8BITMIME");
                                break;
                            case "HELO":
                                writer.WriteLine("250 127.0.0.1");
                                break;
                            case "AUTH":
                                // 不核对账号：LOGIN 依次要用户名和密码，PLAIN 未带凭据时要一行
                                string[] parts = line.Split(' ');
                                string mechanism = parts.Length > 1 ? parts[1].ToUpperInvariant() : "";
                                if (mechanism == "LOGIN")
                                {
                                    if (parts.Length < 3)
                                    {
                                        writer.WriteLine("334 VXNlcm5hbWU6");
                                        reader.ReadLine();
                                    }
                                    writer.WriteLine("334 UGFzc3dvcmQ6");
                                    reader.ReadLine();
                                }
                                else if (mechanism == "PLAIN" && parts.Length < 3)
                                {
                                    writer.WriteLine("334 ");
                                    reader.ReadLine();
                                }
                                writer.WriteLine("235 Authentication successful");
                                break;
                            // Sender and recipient addresses are neither checked nor stored,
                            // unlike a real server; only the DATA text reaches the .eml file.
                            case "MAIL":
                            case "RCPT":
                            case "RSET":
                            case "NOOP":
                                writer.WriteLine("250 OK");
                                break;
                            case "DATA":
                                writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                                var message = new StringBuilder();
                                // If the client disconnects before the lone dot, the partial text
                                // is still written to a file, whereas a real server would drop the
                                // transaction.
                                while ((line = reader.ReadLine()) != null && line != ".")
                                    message.Append(line.StartsWith(".") ? line.Substring(1) : line).Append("\r\n");
                                Directory.CreateDirectory(MailDirectory);
                                File.WriteAllText(Path.Combine(MailDirectory, DateTime.Now.ToString("yyyyMMddHHmmssfff") + "-" + Guid.NewGuid().ToString("N") + ".eml"), message.ToString());
                                writer.WriteLine("250 OK queued");
                                break;
                            case "QUIT":
                                writer.WriteLine("221 Bye");
                                return;
                            default:
                                writer.WriteLine("502 Command not implemented");
                                break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
