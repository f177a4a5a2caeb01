/*
 * Controller for lessons: it lists and searches them, edits and deletes them, and keeps each
 * lesson's HTML content in a file next to the database record. Edit reads and writes that file
 * through ContentFile, and Del removes it through ResLessonBiz.DeleteFolder, in both cases only
 * after the database step succeeds.
 */
using calrivan.control;
using calrivan.entity.framework;
using calrivan.entity.hr;
using calrivan.entity.hr.ViewEntity;
using calrivan.model.framework;
using calrivan.model.hr;
using calrivan.tools;
using System.Collections.Generic;
using System.Text;
using System.Web.Mvc;

namespace calrivan.ui.hr.PaperManage
{
    /// <summary> 课程管理控制器：课程的列表、编辑与删除，课件内容保存为 UploadFiles/{企业}/RsLesson/{课程编号}.shtml（在线学习页读取） </summary>
    public class LessonManageController : BaseController
    {
        /// <summary> 分页查询首页 </summary>
        public ActionResult Index(int pageIndex = 1, int pageSize = 10)
        {
            List<SQLQuery> SQLQueryList = new List<SQLQuery>();
            string txtSearchKey = GetRequestFormValue("txtSearchKey");
            if (!string.IsNullOrEmpty(txtSearchKey))
                SQLQueryList.Add(new SQLQuery(" LessonName like '%{0}%'", txtSearchKey.Replace("'", "''")));
            PagedList<ProLessonEntity> lessonList = ResLessonBiz.GetResLessonViewByPaging(SQLQueryList, pageIndex, pageSize);
            // Ajax searches get only the partial list, and normal requests get the full page.
            if (Request.IsAjaxRequest()) return PartialView("_IndexSearchPost", lessonList);
            return View(lessonList);
        }

        /// <summary> 编辑页 </summary>
        [HttpGet]
        public ActionResult Edit(long? id = 0)
        {
            // Id 0 starts a new lesson with the next generated code and type "normal", and the
            // content is still read through ContentFile for its LessonId.
            ResLesson resLesson = id == 0 ? new ResLesson { LessonCode = ColumnBiz.GetNextColumnCodeValue("ResLesson", "LessonCode"), LessonTypeCode = "normal" } : ResLessonBiz.GetResLessonById(id.Value);
            ViewBag.Content = FileOperate.ReadFile(ContentFile(resLesson.LessonId));
            return View(resLesson);
        }

        /// <summary> 保存课程及其课件内容，课程编号重复时不保存 </summary>
        [HttpPost]
        [ValidateInput(false)]
        public ActionResult Edit(ResLesson resLesson, Photoinfo PhotoEntity, string Content = "")
        {
            // A HasError result means the code is already in use by another lesson, and its
            // message is replaced before it is returned.
            OperateResult result = ResLessonBiz.ExitRsProCodeByCode(resLesson.LessonCode, resLesson.LessonId);
            if (result.HasError)
            {
                result.Message = "课程编号已存在";
                return Json(result);
            }
            result = ResLessonBiz.OpeateResLesson(resLesson, PhotoEntity, this.UserState);
            // The content file is written only after a successful save, with null content stored
            // as an empty file.
            if (!result.HasError)
                FileOperate.CreateFile(ContentFile(resLesson.LessonId), Encoding.UTF8.GetBytes(Content ?? ""));
            return Json(result);
        }

        [HttpPost]
        public ActionResult Del(int id)
        {
            OperateResult result = ResLessonBiz.DelResLessonById(id, this.UserState);
            // The lesson files are removed only after the database delete succeeds.
            if (!result.HasError)
                ResLessonBiz.DeleteFolder(id, id + ".shtml", "File");
            return Json(result);
        }

        /// <summary>
        /// Builds the content file path from the enterprise's physical path and the lesson id, for
        /// example 42 gives ".../RsLesson/42.shtml".
        /// </summary>
        private static string ContentFile(long lessonId)
        {
            return WebSite.EnterpricePhysicalPath + "/RsLesson/" + lessonId + ".shtml";
        }
    }
}
