/*
 * Makes JPEG thumbnails that fit inside a given box and keep the aspect ratio, never enlarging the
 * source, saved with a chosen quality.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;

namespace calrivan.tools
{
    /// <summary>
    /// 图片处理
    /// </summary>
    public class ImageHelper
    {
        /// <summary>
        /// 按给定的高、宽等比缩小图片（不放大），以给定的质量（1-100）存为 jpeg 文件
        /// </summary>
        public static void GetPicThumbnail(Bitmap source, string outPath, int height, int width, int quality)
        {
            // For an 800x600 source and a 200x200 box, the scale is min(1, 0.25, 0.333) = 0.25,
            // giving 200x150.
            double scale = Math.Min(1, Math.Min((double)width / source.Width, (double)height / source.Height));
            // Math.Max keeps each side at least 1 pixel, since Bitmap rejects zero sizes.
            using (Bitmap image = new Bitmap(Math.Max(1, (int)(source.Width * scale)), Math.Max(1, (int)(source.Height * scale))))
            {
                using (Graphics g = Graphics.FromImage(image))
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.DrawImage(source, 0, 0, image.Width, image.Height);
                }
                ImageCodecInfo jpeg = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                EncoderParameters parameters = new EncoderParameters(1);
                // The Quality encoder parameter is given as a long.
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
                image.Save(FileOperate.LocalPath(outPath), jpeg, parameters);
            }
        }
    }
}
