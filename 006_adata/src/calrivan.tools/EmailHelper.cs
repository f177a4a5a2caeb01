/*
 * Sends one HTML e-mail through an SMTP server, with UTF-8 subject, body and display names,
 * optional SSL, and an explicit user name and password. Any listed files that exist on disk are
 * attached. On success a fresh OperateResult is returned. Any exception is turned into one by
 * ToOperateResult instead of propagating, and the message and client are disposed either way.
 */
using System;
using System.Net.Mail;
using System.Net;
using System.IO;
using System.Text;
using System.Net.Mime;


namespace calrivan.tools
{
    /// <summary>
    /// E-mail帮助类
    /// </summary>
    public static class EmailHelper
    {
        /// <summary>
        /// 发送邮件公开函数
        /// </summary>
        /// <param name="mailServerName">邮件服务器，如smtp.sina.com </param>
        /// <param name="mailFrom">邮件发送人</param>
        /// <param name="senderDisplayName">邮件发送人显示的名称</param>
        /// <param name="mailTo">邮件收件人</param>
        /// <param name="receiveDisplayName">邮件收件人显示的名称</param>
        /// <param name="subject">邮件主题</param>
        /// <param name="body">邮件主体内容</param>
        /// <param name="userName">邮箱账号</param>
        /// <param name="password">邮箱密码</param>
        /// <param name="enableSSL">是否使用SSL连接SMTP服务器，默认为false</param>
        /// <param name="fileList">附件，物理文件路径列表</param>
        /// <returns>执行结果OperateResult</returns>
        public static OperateResult SendMail(string mailServerName,
                                                 string mailFrom,
                                                 string senderDisplayName,
                                                 string mailTo,
                                                 string receiveDisplayName,
                                                 string subject,
                                                 string body,
                                                 string userName,
                                                 string password,
                                                 bool enableSSL = false,
                                                 string[] fileList = null)
        {
            // This stays the default result unless an exception replaces it in the catch.
            OperateResult result = new OperateResult();
            SmtpClient client = null;
            MailMessage objMail = null;

            try
            {
                Encoding encoding = Encoding.UTF8;

                client = new SmtpClient(mailServerName);
                MailAddress from = new MailAddress(mailFrom, senderDisplayName, encoding);
                MailAddress to = new MailAddress(mailTo, receiveDisplayName, encoding);
                objMail = new MailMessage(from, to);//创建新的电子邮件信息

                //判断是否有附件
                if (fileList != null && fileList.Length > 0)
                {
                    //根据物理路径添加附件
                    for (int i = 0; i < fileList.Length; i++)
                    {
                        var url = fileList[i];
                        // Paths that do not exist are skipped silently, so the mail still goes out
                        // with fewer attachments.
                        if (File.Exists(url))
                        {
                            var attachment = new Attachment(url);
                            ContentDisposition cd = attachment.ContentDisposition;
                            // Copies the file's creation, last-write and last-access times into
                            // the attachment's Content-Disposition header.
                            cd.CreationDate = File.GetCreationTime(url);
                            cd.ModificationDate = File.GetLastWriteTime(url);
                            cd.ReadDate = File.GetLastAccessTime(url);
                            objMail.Attachments.Add(attachment);
                        }
                    }
                }


                //绑定电子邮件正文内容
                objMail.Subject = subject;
                objMail.SubjectEncoding = encoding;
                objMail.Body = body;
                objMail.BodyEncoding = encoding;
                // The body is always marked as HTML, so callers are expected to pass markup.
                objMail.IsBodyHtml = true;

                //转换芳为邮件，绑定SMTP主机
                client.DeliveryMethod = SmtpDeliveryMethod.Network;
                client.EnableSsl = enableSSL;
                // This must come before Credentials is set. Setting UseDefaultCredentials replaces
                // or clears Credentials, so the reverse order would lose the user name and
                // password.
                client.UseDefaultCredentials = false;
                NetworkCredential credentials = new NetworkCredential(userName, password);
                client.Credentials = credentials;

                // Send blocks until the server accepts the message or throws, for example on a
                // failed login or an unreachable host.
                client.Send(objMail);

            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            finally
            {
                // Disposing the message also releases its attachments and their open files. The
                // null checks cover an exception thrown before either object was created.
                if (objMail != null)
                {
                    objMail.Dispose();
                }
                if (client != null)
                {
                    client.Dispose();
                }
            }

            return result;
        }
    }
}
