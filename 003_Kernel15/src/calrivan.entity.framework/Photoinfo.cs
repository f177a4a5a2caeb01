/*
 * Carries the crop request a page posts: photo type and folder, source image fields, PhotoRate,
 * the selection's PointX and PointY as integers and its width and height as doubles.
 */
namespace calrivan.entity.framework
{
    /// <summary>
    /// 像片裁剪信息（页面提交）
    /// </summary>
    public class Photoinfo
    {
        public string PhotoTypeName { get; set; }
        public string PhotoFolder { get; set; }
        public string HidSourceImage { get; set; }
        public string SourceImageUrl { get; set; }
        public decimal PhotoRate { get; set; }
        public int PointX { get; set; }
        public int PointY { get; set; }
        public double SelectedWidth { get; set; }
        public double SelectedHeight { get; set; }
    }
}
