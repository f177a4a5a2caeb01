/*
 * Holds one study note joined with its lesson name and the writer's login name, keyed by an int
 * Id.
 */
namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 学习笔记（含课程、学员）
    /// </summary>
    public class NoteEntity
    {
        public int Id { get; set; }

        public string NoteContent { get; set; }

        public string LessonName { get; set; }

        public string LoginName { get; set; }
    }
}
