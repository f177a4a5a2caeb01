/*
 * The EF entity for a news item, keyed by NewId. Its body lives in a file located by NewPath and
 * NewId, and BrowseNumber is a nullable view count.
 */
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.cms
{
    /// <summary>
    /// 新闻（正文存于 ~/FileData/news/{NewPath}/{NewId}.shtml）
    /// </summary>
    public class CmsNews
    {
        [Key]
        public int NewId { get; set; }
        public int CatalogId { get; set; }
        public string Title { get; set; }
        public string KeyBoard { get; set; }
        public string Summary { get; set; }
        public string NewPath { get; set; }
        public string NewImg { get; set; }
        public int? BrowseNumber { get; set; }
    }
}
