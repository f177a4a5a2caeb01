/*
 * The EF entity for a file-library article, keyed by FileId. The article's directory and
 * description file are located from FilePath plus FileId, so the description text is not a column
 * here.
 */
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.cms
{
    /// <summary>
    /// 文件库文章（说明存于 ~/FileData/files/{FilePath}/{FileId}/des/{FileId}.shtml）
    /// </summary>
    public class CmsFiles
    {
        [Key]
        public int FileId { get; set; }
        public int CatalogId { get; set; }
        public string Title { get; set; }
        public string KeyBoard { get; set; }
        public string Summary { get; set; }
        public string FilePath { get; set; }
        public string FileImg { get; set; }
    }
}
