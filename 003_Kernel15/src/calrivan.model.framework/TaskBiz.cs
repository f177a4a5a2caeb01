/*
 * Stores scheduled task rows and tells a WCF listener service about changes. Save and delete write
 * the task change and an operate-log row, then ask the listener to modify or remove the task. The
 * enterprise methods push or clear a whole enterprise's task set on the listener. Every listener
 * call is skipped when WebSite.WCFListener is null or empty. The write and trigger methods turn
 * exceptions into an OperateResult, but the read methods let exceptions through.
 */
using calrivan.entity.framework;
using calrivan.model.framework.WCFListener;
using calrivan.tools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using HgTask = calrivan.entity.framework.HgTask;

namespace calrivan.model.framework
{
    /// <summary>
    /// 任务业务
    /// </summary>
    public static class TaskBiz
    {
        /// <summary>
        /// 获取任务地视图列表
        /// </summary>
        /// <returns></returns>
        public static List<TaskViewEntity> GetTaskListView()
        {
            using (EntityFrameworkContainer context = new EntityFrameworkContainer())
            {
                // This raw SQL joins each task to its type so the view also carries TypeName and
                // Component, and lists higher TaskId values first.
                StringBuilder sqlClient = new StringBuilder();
                sqlClient.Append("select HgTask.*,HgTaskType.TypeName,HgTaskType.Component from HgTask");
                sqlClient.Append(" inner join HgTaskType on HgTask.TypeCode=HgTaskType.TypeCode");
                sqlClient.Append(" order by HgTask.TaskId desc");
                // SqlQuery fills TaskViewEntity properties from result columns by name, and the
                // rows are loaded before the context is disposed.
                var data = context.Database.SqlQuery<TaskViewEntity>(sqlClient.ToString()).ToList();
                return data;
            }

        }

        /// <summary>
        /// 保存任务对象
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        public static OperateResult SaveTaskObject(HgTask task, UserState userOperator)
        {
            // Checks the input, inserts or updates the task, writes a log row, then tells the
            // listener to modify or remove the task depending on IsActive.
            OperateResult result = new OperateResult();
            try
            {
                using (EntityFrameworkContainer context = new EntityFrameworkContainer())
                {
                    // Both checks run before returning, so the result holds every field error at
                    // once.
                    if (string.IsNullOrWhiteSpace(task.TaskName))
                    {
                        result.HasError = true;
                        result.PutValue("TaskName", "不允许为空");
                    }
                    if (string.IsNullOrWhiteSpace(task.TypeCode))
                    {
                        result.HasError = true;
                        result.PutValue("TypeCode", "请正确选择任务类型");
                    }

                    if (result.HasError)
                        return result;

                    // A TaskId of 0 means a new task, which is saved at once so the
                    // database-assigned TaskId is set before the log row records it.
                    if (task.TaskId == 0)
                    {
                        task.CreateTime = DateTime.Now;
                        task.Creator = userOperator.User.RealName;
                        context.HgTask.Add(task);
                        context.SaveChanges();
                    }
                    else
                    {
                        // The passed-in task is attached as Modified. CreateTime and Creator are
                        // left out so the stored creation values stay, and the update commits with
                        // the log row at the SaveChanges below.
                        var entityEntry = context.Entry(task);

                        entityEntry.State = System.Data.Entity.EntityState.Modified;
                        entityEntry.Property(s => s.CreateTime).IsModified = false;
                        entityEntry.Property(s => s.Creator).IsModified = false;
                    }

                    //写日志
                    HgPermission permissionOperator = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    // The same "编辑任务" text is logged for inserts and updates, and the permission
                    // code is empty when no permission matches the controller and action.
                    HgOperateLog operateLog = OperateLogBiz.CreateOperateLog(userOperator.User.UserId, userOperator.User.RealName,
                        "编辑任务:" + task.TaskName, permissionOperator == null ? "" : permissionOperator.PermissionCode, task.TaskId.ToString(), "HgTask", "");
                    context.HgOperateLog.Add(operateLog);

                    context.SaveChanges();

                    //查询类型的实现组件
                    if (task.HgTaskType == null)
                    {
                        // Find looks up HgTaskType by TypeCode, which fills the type on a task
                        // whose navigation property was never loaded.
                        task.HgTaskType = context.HgTaskType.Find(task.TypeCode);
                    }
                    // An inactive task is removed from the listener instead of being modified.
                    if (task.IsActive)
                        TriggerEditTaskEvent(task);
                    else
                        TriggerDeleteTaskEvent(task);
                }
            }
            catch (Exception ex)
            {
                // The trigger results above are thrown away, so a listener failure does not show
                // in this result.
                result = ex.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// 删除任务对象
        /// </summary>
        /// <param name="taskId"></param>
        /// <param name="userOperator"></param>
        /// <returns></returns>
        public static OperateResult DeleteTaskObject(int taskId, UserState userOperator)
        {
            OperateResult result = new OperateResult();
            try
            {
                using (EntityFrameworkContainer context = new EntityFrameworkContainer())
                {
                    HgTask task = context.HgTask.Find(taskId);
                    if (task == null)
                    {
                        result.HasError = true;
                        result.Message = string.Format("未发现编号为[{0}]的任务", taskId);
                        return result;
                    }

                    // The removal and its log row commit together in the SaveChanges below.
                    context.HgTask.Remove(task);

                    //写日志
                    HgPermission permissionOperator = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    HgOperateLog operateLog = OperateLogBiz.CreateOperateLog(userOperator.User.UserId, userOperator.User.RealName,
                        "删除任务:" + task.TaskName, permissionOperator == null ? "" : permissionOperator.PermissionCode, task.TaskId.ToString(), "HgTask", "");
                    context.HgOperateLog.Add(operateLog);

                    context.SaveChanges();
                    // The listener is told only after the database commit, using the task loaded
                    // earlier.
                    TriggerDeleteTaskEvent(task);

                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// 通过任务编号获取任务
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static HgTask GetTaskById(int id)
        {
            using (EntityFrameworkContainer context = new EntityFrameworkContainer())
            {
                // Returns null when no task has this id.
                return context.HgTask.Find(id);
            }
        }

        /// <summary>
        /// 获取所有的可能任务类型
        /// </summary>
        /// <returns></returns>
        public static List<HgTaskType> GetAllTaskType()
        {
            using (EntityFrameworkContainer context = new EntityFrameworkContainer())
            {
                return context.HgTaskType.ToList();
            }
        }

        /// <summary>
        /// 触发后台事件，修改任务编辑
        /// </summary>
        public static OperateResult TriggerEditTaskEvent(HgTask task)
        {
            OperateResult result = new OperateResult();
            try
            {

                // With no listener address set, the method returns success without sending
                // anything.
                if (string.IsNullOrEmpty(WebSite.WCFListener))
                    return result;

                WCFListener.WCFListener wcfClient = new WCFListener.WCFListener();
                TaskChange changeInfo = CreateTaskChange(EnumTaskChangeType.Modify, task);
                // The out values success and hasError are never read afterwards, so the result
                // reports only exceptions.
                bool success = true;

                bool hasError = true;
                wcfClient.DoTaskChanged(changeInfo, out success, out hasError);
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }

            return result;
        }

        /// <summary>
        /// 触发后台事件，删除任务
        /// </summary>
        public static OperateResult TriggerDeleteTaskEvent(HgTask task)
        {
            OperateResult result = new OperateResult();
            try
            {

                if (string.IsNullOrEmpty(WebSite.WCFListener))
                    return result;

                WCFListener.WCFListener wcfClient = new WCFListener.WCFListener();
                TaskChange changeInfo = CreateTaskChange(EnumTaskChangeType.Delete, task);

                bool success = true;

                bool hasError = true;
                wcfClient.DoDeleteTask(changeInfo, out success, out hasError);
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// Builds the change message from the current site's database name and enterprise code,
        /// looks up the enterprise name in the static cache, and copies the task into the
        /// listener's own HgTask type.
        /// </summary>
        private static TaskChange CreateTaskChange(EnumTaskChangeType changeType, HgTask task)
        {
            return new TaskChange()
            {
                ChangeType = changeType,
                DatabaseName = WebSite.CurrentDatabaseName,
                EnterpriseName = StaticCacheStrategy.Enterprise.GetEnterpriseName(WebSite.CurrentEnterpriseCode),
                EnterproseCode = WebSite.CurrentEnterpriseCode,
                Task = task.CopyObject<WCFListener.HgTask>()
            };
        }

        /// <summary>
        /// Sends the whole task list of one enterprise to the listener in a single call.
        /// </summary>
        public static OperateResult TriggerSetEnterpriseTask(string enterpriseCode, string enterpriseName, string databaseName, List<HgTask> taskList)
        {
            OperateResult result = new OperateResult();
            try
            {
                if (string.IsNullOrEmpty(WebSite.WCFListener))
                    return result;

                EnterpirseTask enterpirseTask = new EnterpirseTask();
                enterpirseTask.EnterpriseCode = enterpriseCode;
                enterpirseTask.EnterpriseName = enterpriseName;
                enterpirseTask.DatabaseName = databaseName;
                // The array has exactly one slot per task, filled in list order, so an empty list
                // sends an empty array.
                enterpirseTask.Task = new WCFListener.HgTask[taskList.Count];
                int i = 0;
                foreach (HgTask taskItem in taskList)
                {
                    enterpirseTask.Task[i] = taskItem.CopyObject<WCFListener.HgTask>();
                    i++;
                }

                WCFListener.WCFListener wcfClient = new WCFListener.WCFListener();
                bool success = true;

                bool hasError = true;
                wcfClient.SetEnterpriseTask(enterpirseTask, out success, out hasError);
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// Asks the listener to drop all tasks of the given enterprise. Like the other triggers, it
        /// ignores the out flags and reports only exceptions.
        /// </summary>
        public static OperateResult TriggerClearEnterpriseTask(string enterpriseCode)
        {
            OperateResult result = new OperateResult();
            try
            {
                if (string.IsNullOrEmpty(WebSite.WCFListener))
                    return result;

                WCFListener.WCFListener wcfClient = new WCFListener.WCFListener();
                bool success = true;

                bool hasError = true;
                wcfClient.RemoveEnterpriseTask(enterpriseCode, out success, out hasError);
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// Returns null when no listener is set, and does not catch exceptions from the service
        /// call.
        /// </summary>
        public static EnterpirseTask[] GetAllEnterpriseTask()
        {
            if (string.IsNullOrEmpty(WebSite.WCFListener))
                return null;
            WCFListener.WCFListener wcfClient = new WCFListener.WCFListener();
            return wcfClient.GetAllEnterpriseTask();
        }

    }
}
