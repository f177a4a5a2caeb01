/*
 * One output file of a photo type, its name with width and height, filled by
 * PhotoTypeEntity.Create.
 */
namespace calrivan.entity.framework
{
    /// <summary>
    /// 裁剪后保存的像片（文件名及尺寸）
    /// </summary>
    public class TargetPhotoName
    {
        public string PhotoName { get; set; }
        public int PhotoWidth { get; set; }
        public int PhotoHeight { get; set; }
    }
}
