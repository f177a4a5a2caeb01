/*
 * Adds the catalog name and the numindex value to the inherited HgPhotoBank fields.
 */
namespace calrivan.entity.framework
{
    /// <summary>
    /// 图片银行视图（图片、目录名称及引用次数）
    /// </summary>
    public class PhotoBankViewEntity : HgPhotoBank
    {
        public string CatalogName { get; set; }
        public int numindex { get; set; }
    }
}
