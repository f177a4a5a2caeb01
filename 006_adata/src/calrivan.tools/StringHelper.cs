using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace calrivan.tools
{
    /// <summary>
    /// 随机验证码及其图片
    /// </summary>
    public static class StringHelper
    {
        private static readonly Random random = new Random();
        private const string CodeChars = "23456789ABCDEFGHJKLMNPQRSTUVWXYZ";

        /// <summary>
        /// 指定长度的随机验证码（数字与大写字母，去掉易混的 0、1、I、O）
        /// </summary>
        public static string CreateRandomCode(int length)
        {
            char[] code = new char[length];
            lock (random)
            {
                for (int i = 0; i < length; i++)
                    code[i] = CodeChars[random.Next(CodeChars.Length)];
            }
            return new string(code);
        }

        /// <summary>
        /// 验证码图片（jpeg）
        /// </summary>
        public static byte[] CreateImage(string code)
        {
            using (Bitmap image = new Bitmap(code.Length * 14 + 10, 26))
            using (Graphics g = Graphics.FromImage(image))
            using (Font font = new Font(FontFamily.GenericSansSerif, 14, FontStyle.Bold, GraphicsUnit.Pixel))
            using (MemoryStream stream = new MemoryStream())
            {
                g.Clear(Color.White);
                lock (random)
                {
                    for (int i = 0; i < 5; i++)
                        g.DrawLine(Pens.Silver, random.Next(image.Width), random.Next(image.Height), random.Next(image.Width), random.Next(image.Height));
                }
                g.DrawString(code, font, Brushes.DarkBlue, 4, 4);
                image.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }
    }
}
