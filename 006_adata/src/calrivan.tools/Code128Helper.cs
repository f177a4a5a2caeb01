/*
 * Draws a Code128 barcode bitmap with ZXing.Net and can print the encoded text centred below the
 * bars. ZXing draws only the bars, and this code adds the text area itself when ValueFont is set.
 */
using System.Drawing;
using ZXing;
using ZXing.OneD;

namespace calrivan.tools
{
    /// <summary>
    /// Code128 条形码图片（ZXing.Net 编码）
    /// </summary>
    public class Code128Helper
    {
        /// <summary>
        /// 编码方式：Code128 自动选择字符集，Code128A 使用 A 字符集
        /// </summary>
        public enum Encode
        {
            Code128,
            Code128A
        }

        /// <summary>
        /// Defaults to 40 pixels.
        /// </summary>
        private uint height = 40;

        /// <summary>
        /// 条码高度（像素）
        /// </summary>
        public uint Height { get { return height; } set { height = value; } }

        /// <summary>
        /// 条码下方显示编码文字的字体，为 null 时不显示
        /// </summary>
        public Font ValueFont { get; set; }

        public Bitmap GetCodeImage(string text, Encode encode)
        {
            // PureBarcode keeps ZXing from adding text, since the caption is drawn separately
            // below.
            Code128EncodingOptions options = new Code128EncodingOptions { Height = (int)Height, PureBarcode = true };
            if (encode == Encode.Code128A)
                options.ForceCodeset = Code128EncodingOptions.Codesets.A;
            Bitmap bars = new BarcodeWriter { Format = BarcodeFormat.CODE_128, Options = options }.Write(text);
            if (ValueFont == null)
                return bars;
            // The canvas is the bar width and grows in height by one line of ValueFont.
            Bitmap image = new Bitmap(bars.Width, bars.Height + ValueFont.Height);
            using (Graphics g = Graphics.FromImage(image))
            {
                g.Clear(Color.White);
                g.DrawImage(bars, 0, 0);
                SizeF size = g.MeasureString(text, ValueFont);
                // The x position centres the text, with (image width - text width) / 2, and y
                // starts where the bars end.
                g.DrawString(text, ValueFont, Brushes.Black, (image.Width - size.Width) / 2, bars.Height);
            }
            // The bar bitmap is disposed only after it is copied. When there is no font, it is
            // returned directly and the caller owns it.
            bars.Dispose();
            return image;
        }
    }
}
