/*
 * The EF entity for a journal note, keyed by NoteId. Its Content is an ordinary mapped column.
 */
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.cms
{
    /// <summary>
    /// 期刊
    /// </summary>
    public class CmsNotes
    {
        [Key]
        public int NoteId { get; set; }
        public int CatalogId { get; set; }
        public string Title { get; set; }
        public string Nick { get; set; }
        public string Name { get; set; }
        public string Content { get; set; }
    }
}
