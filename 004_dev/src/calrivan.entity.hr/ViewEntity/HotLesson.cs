/*
 * Holds one row of the popular-lessons list, tying a lesson to its activity item and lecturer
 * name, with an int nums beside the ids.
 */
namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 热门课程
    /// </summary>
    public class HotLesson
    {
        public int nums { get; set; }

        public long LessonId { get; set; }

        public long TrainId { get; set; }

        public string LectuerName { get; set; }

        public string LessonName { get; set; }

        public long ItemId { get; set; }
    }
}
