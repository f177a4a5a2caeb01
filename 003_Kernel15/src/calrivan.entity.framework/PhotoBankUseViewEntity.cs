/*
 * Adds IsMain and UseColumn to the inherited HgPhotoBank fields for one photo use.
 */
namespace calrivan.entity.framework
{
    /// <summary>
    /// 图片引用视图（图片及引用信息）
    /// </summary>
    public class PhotoBankUseViewEntity : HgPhotoBank
    {
        public bool IsMain { get; set; }
        public string UseColumn { get; set; }
    }
}
