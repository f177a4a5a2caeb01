/*
 * Holds only an Id, the key by naming convention, and a creation time.
 */
using System;

namespace calrivan.entity.hr
{
    /// <summary>
    /// 课程库百度云文件任务
    /// </summary>
    public class LibraryTask
    {
        public int Id { get; set; }

        public DateTime CreateTime { get; set; }
    }
}
