/*
 * A flat view of a news item plus its body text.
 */
namespace calrivan.entity.cms
{
    /// <summary>
    /// 新闻视图（新闻及正文）
    /// </summary>
    public class NewsViewEntity
    {
        public int NewId { get; set; }
        public int CatalogId { get; set; }
        public string Title { get; set; }
        public string KeyBoard { get; set; }
        public string Summary { get; set; }
        public string NewPath { get; set; }
        public string NewImg { get; set; }
        public int? BrowseNumber { get; set; }
        public string Content { get; set; }

        /// <summary>
        /// Copies all columns, including the nullable BrowseNumber, and leaves Content null for the
        /// caller to load from the body file. Null in gives null out.
        /// </summary>
        public static NewsViewEntity CloneNews(CmsNews news)
        {
            if (news == null)
                return null;
            return new NewsViewEntity
            {
                NewId = news.NewId,
                CatalogId = news.CatalogId,
                Title = news.Title,
                KeyBoard = news.KeyBoard,
                Summary = news.Summary,
                NewPath = news.NewPath,
                NewImg = news.NewImg,
                BrowseNumber = news.BrowseNumber
            };
        }
    }
}
