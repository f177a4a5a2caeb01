/*
 * Serves the task list and the task edit form, and returns JSON results for saving and deleting a
 * task and for re-rendering the form's option section. All task reads and writes go through
 * TaskBiz. LoadOpton rebuilds only the option part of the edit form for a given type code and
 * returns it as an HTML string inside an OperateResult.
 */
using System;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using calrivan.entity.framework;
using calrivan.model.framework;
using calrivan.control;
using calrivan.tools;

namespace calrivan.ui.framework.Controllers.framework
{
    public class TaskController : BaseController
    {
        public ActionResult Index()
        {
            // The same list feeds both branches: Ajax requests get only the _indexSearchPost
            // partial, and other requests get the full page.
            var list = TaskBiz.GetTaskListView();

            if (Request.IsAjaxRequest())
                return PartialView("_indexSearchPost", list);
            return View(list);
        }


        [HttpGet]
        public ActionResult Edit(int? id)
        {
            OperateResult result = new OperateResult();


            HgTask task = null;

            if (!id.HasValue)
            {
                // Without an id, the form opens on a new, unsaved task that is prefilled with a
                // 30-day interval schedule.
                task = new HgTask()
                {
                    PeriodUnit = EnumTaskPeriodUnit.Day,   //新建的时候，默认周期单位为【天】
                    PeriodValue = "30",  //新建的时候，默认周期数为【30】
                    TaskPeriod = EnumTaskPeriodType.IntervalTime  //新建的时候，任务类型为【间隔时间】
                };
            }
            else
            {
                task = TaskBiz.GetTaskById(id.Value);
                // An unknown id ends in a 404 whose message names the id, and this happens before
                // any ViewBag data is built.
                if (task == null)
                {
                    return HttpNotFound("未发现编号为【" + id.ToString() + "】的任务项");
                }

            }
            // Both dropdown sources are filled for new and existing tasks, and the option list is
            // chosen by the task's TypeCode.
            ViewBag.TaskOptionList = HgTaskType.GetTaskOptionList(task.TypeCode);
            ViewBag.TaskTypeList = TaskBiz.GetAllTaskType();
            return View(task);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult Edit(HgTask task)
        {
            // The bound task is saved along with the current UserState, and the OperateResult goes
            // back as JSON whether or not it reports an error.
            OperateResult result = TaskBiz.SaveTaskObject(task, this.UserState);

            return Json(result);
        }


        [UserRight(CheckRight = false)]
        [HttpPost]
        public JsonResult LoadOpton(string typeCode)
        {
            OperateResult result = new OperateResult();
            // A null or empty typeCode returns an error result without rendering anything.
            if (string.IsNullOrEmpty(typeCode))
            {
                result.HasError = true;
                result.Message = "参数【typeCode】丢失，请重新进行此操作";
                return Json(result);
            }
            ViewBag.TaskOptionList = HgTaskType.GetTaskOptionList(typeCode);

            // The partial is rendered with an empty HgTask and the option list for typeCode, and
            // the resulting HTML string is carried back in ResultObject.
            result.ResultObject = RenderPartialViewToString("_editOptionPart", new HgTask());
            return Json(result);
        }

        /// <summary>
        /// 执行删除操作
        /// </summary>
        /// <param name="taskId"></param>
        /// <returns></returns>
        [HttpPost]
        public JsonResult Delete(int taskId)
        {
            OperateResult result = TaskBiz.DeleteTaskObject(taskId, this.UserState);
            return Json(result);
        }


    }
}
