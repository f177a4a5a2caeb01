/*
 * A flat view of a file-library article that adds a Content field for the description text. The
 * list query fills it with null.
 */
namespace calrivan.entity.cms
{
    /// <summary>
    /// 文件库文章视图（文章及说明）
    /// </summary>
    public class FilesViewEntity
    {
        public int FileId { get; set; }
        public int CatalogId { get; set; }
        public string Title { get; set; }
        public string KeyBoard { get; set; }
        public string Summary { get; set; }
        public string FilePath { get; set; }
        public string FileImg { get; set; }
        public string Content { get; set; }

        /// <summary>
        /// Copies every column but leaves Content null for the caller to fill from the description
        /// file. Null in gives null out.
        /// </summary>
        public static FilesViewEntity CloneFiles(CmsFiles files)
        {
            if (files == null)
                return null;
            return new FilesViewEntity
            {
                FileId = files.FileId,
                CatalogId = files.CatalogId,
                Title = files.Title,
                KeyBoard = files.KeyBoard,
                Summary = files.Summary,
                FilePath = files.FilePath,
                FileImg = files.FileImg
            };
        }
    }
}
