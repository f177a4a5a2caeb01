/*
 * Holds per-lesson progress within an activity, pairing AllCount with StudyCount under trainid and
 * lessionid.
 */
namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 课程学习进度
    /// </summary>
    public class ProlessonProcess
    {
        public long trainid { get; set; }

        public long lessionid { get; set; }

        public int AllCount { get; set; }

        public int StudyCount { get; set; }
    }
}
