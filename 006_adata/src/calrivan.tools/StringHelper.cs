/*
 * Makes captcha codes from a fixed 32-character alphabet and draws them as JPEG bytes, and also
 * normalizes path separators. Code generation and image drawing share one static Random. Both lock
 * on it because Random is not safe for concurrent use. The image size follows the code length, and
 * noise lines are drawn before the text so the characters stay on top.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace calrivan.tools
{
    /// <summary>
    /// 验证码：随机字符及其图片
    /// </summary>
    public static class StringHelper
    {
        private const string CodeChars = "23456789ABCDEFGHJKLMNPQRSTUVWXYZ";
        private static readonly Random random = new Random();

        /// <summary>
        /// 生成指定长度的随机验证码（数字和大写字母，去掉易混的 0、1、I、O）
        /// </summary>
        public static string CreateRandomCode(int length)
        {
            var code = new StringBuilder();
            lock (random)
            {
                // A zero or negative length gives an empty string.
                for (int i = 0; i < length; i++)
                    code.Append(CodeChars[random.Next(CodeChars.Length)]);
            }
            return code.ToString();
        }

        /// <summary>
        /// 验证码图片（jpeg）
        /// </summary>
        public static byte[] CreateImage(string code)
        {
            code = code ?? "";
            // The width is 14 pixels per character plus a 10-pixel margin. For example, 4
            // characters give 66×24, and a null or empty code gives 10×24.
            using (var image = new Bitmap(code.Length * 14 + 10, 24))
            using (Graphics g = Graphics.FromImage(image))
            using (var font = new Font(FontFamily.GenericSansSerif, 13, FontStyle.Bold))
            using (var stream = new MemoryStream())
            {
                g.Clear(Color.White);
                lock (random)
                {
                    // Ten random silver lines are drawn as background noise, each with both ends
                    // inside the image.
                    for (int i = 0; i < 10; i++)
                        g.DrawLine(Pens.Silver, random.Next(image.Width), random.Next(image.Height), random.Next(image.Width), random.Next(image.Height));
                }
                g.DrawString(code, font, Brushes.DarkBlue, 3, 2);
                image.Save(stream, ImageFormat.Jpeg);
                // The bytes are copied out before the using blocks dispose the stream, bitmap and
                // graphics.
                return stream.ToArray();
            }
        }

        /// <summary>
        /// 路径中的 / 与 \ 统一为本机的目录分隔符（Windows 上即把 / 换为 \）
        /// </summary>
        public static string FormatSlashToBackslash(string path)
        {
            // Both kinds of slash become the platform separator. On Windows "a/b\c" becomes
            // "a\b\c", and where the separator is '/' it becomes "a/b/c". Null passes through.
            return path == null ? null : path.Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar);
        }
    }
}
