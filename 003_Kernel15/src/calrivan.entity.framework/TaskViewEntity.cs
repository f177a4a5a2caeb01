/*
 * Adds the task type's TypeName and Component to the inherited HgTask fields.
 */
namespace calrivan.entity.framework
{
    /// <summary>
    /// 任务视图（任务及任务类型）
    /// </summary>
    public class TaskViewEntity : HgTask
    {
        public string TypeName { get; set; }
        public string Component { get; set; }
    }
}
