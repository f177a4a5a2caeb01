/*
 * Holds only a question's catalog id and its HardGrade string.
 */
namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 试题的目录与难度
    /// </summary>
    public class QuestionItem
    {
        public int CatalogId { get; set; }

        public string HardGrade { get; set; }
    }
}
