// 任务监听服务（WCF）的替代：进程内保存各企业被告知的任务，按服务引用的客户端接口应答（TaskBiz 调用）。
// 只在 appSettings 的 WCFListener 不为空时被调用；不执行任务本身。
using System;
using System.Collections.Generic;
using System.Linq;
using calrivan.entity.framework;

namespace calrivan.model.framework.WCFListener
{
    public enum EnumTaskChangeType
    {
        Modify,
        Delete
    }

    /// <summary>
    /// 任务（服务契约中的任务数据）
    /// </summary>
    public class HgTask
    {
        public int TaskId { get; set; }
        public string TaskName { get; set; }
        public string TypeCode { get; set; }
        public EnumTaskPeriodType TaskPeriod { get; set; }
        public EnumTaskPeriodUnit PeriodUnit { get; set; }
        public string PeriodValue { get; set; }
        public bool IsActive { get; set; }
        public DateTime CreateTime { get; set; }
        public string Creator { get; set; }
    }

    /// <summary>
    /// 单个任务的变更
    /// </summary>
    public class TaskChange
    {
        public EnumTaskChangeType ChangeType { get; set; }
        public string DatabaseName { get; set; }
        public string EnterpriseName { get; set; }
        public string EnterproseCode { get; set; }
        public HgTask Task { get; set; }
    }

    /// <summary>
    /// 企业及其全部任务
    /// </summary>
    public class EnterpirseTask
    {
        public string EnterpriseCode { get; set; }
        public string EnterpriseName { get; set; }
        public string DatabaseName { get; set; }
        public HgTask[] Task { get; set; }
    }

    /// <summary>
    /// 任务监听服务客户端
    /// </summary>
    public class WCFListener
    {
        private static readonly Dictionary<string, EnterpirseTask> enterprises = new Dictionary<string, EnterpirseTask>();

        public void DoTaskChanged(TaskChange change, out bool success, out bool hasError)
        {
            lock (enterprises)
            {
                EnterpirseTask enterprise;
                if (!enterprises.TryGetValue(change.EnterproseCode, out enterprise))
                {
                    enterprise = new EnterpirseTask { EnterpriseCode = change.EnterproseCode, Task = new HgTask[0] };
                    enterprises[change.EnterproseCode] = enterprise;
                }
                enterprise.EnterpriseName = change.EnterpriseName;
                enterprise.DatabaseName = change.DatabaseName;
                enterprise.Task = enterprise.Task.Where(t => t.TaskId != change.Task.TaskId).Concat(new[] { change.Task }).ToArray();
            }
            success = true;
            hasError = false;
        }

        public void DoDeleteTask(TaskChange change, out bool success, out bool hasError)
        {
            lock (enterprises)
            {
                EnterpirseTask enterprise;
                success = enterprises.TryGetValue(change.EnterproseCode, out enterprise) && enterprise.Task.Any(t => t.TaskId == change.Task.TaskId);
                if (success)
                    enterprise.Task = enterprise.Task.Where(t => t.TaskId != change.Task.TaskId).ToArray();
            }
            hasError = false;
        }

        public void SetEnterpriseTask(EnterpirseTask enterpriseTask, out bool success, out bool hasError)
        {
            lock (enterprises)
                enterprises[enterpriseTask.EnterpriseCode] = enterpriseTask;
            success = true;
            hasError = false;
        }

        public void RemoveEnterpriseTask(string enterpriseCode, out bool success, out bool hasError)
        {
            lock (enterprises)
                success = enterprises.Remove(enterpriseCode);
            hasError = false;
        }

        public EnterpirseTask[] GetAllEnterpriseTask()
        {
            lock (enterprises)
                return enterprises.Values.ToArray();
        }
    }
}
