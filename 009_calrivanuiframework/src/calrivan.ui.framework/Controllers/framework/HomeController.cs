/*
 * Serves the home page and its parts that load after the page itself: task counts, news, exam and
 * lesson lists, paged exam and course catalogs, lesson details and teacher details. Most POST
 * endpoints render a partial view to an HTML string and return it as ResultObject inside a JSON
 * OperateResult, for the client to insert. Exams, lessons and paged lists are fetched per user
 * through base.UserState. The paged list actions return only the list partial on AJAX requests, so
 * the same URL serves both the first full page and later page loads.
 */
using System;
using System.Collections.Generic;
using calrivan.control;
using calrivan.control.page;
using calrivan.entity.framework;
using calrivan.entity.hr.ViewEntity;
using calrivan.tools;
using calrivan.model.framework;
using calrivan.model.hr;
using System.Linq;
using calrivan.entity.cms;
using calrivan.entity.hr;
using calrivan.model.cms;
using System.Linq.Expressions;
using System.Web.Mvc;

namespace calrivan.ui.framework.Controllers.framework
{
    public class HomeController : calrivan.model.framework.BaseController
    {
        public ActionResult Index()
        {
            // The first render gets six active tests and six active trainings; LoadTopTestList and
            // LoadLesson use the same default when they refresh these lists.
            ViewBag.Testdata = ManangeCenterBiz.ViewOwnerTestActive(base.UserState, 6);
            ViewBag.LessonData = ManangeCenterBiz.ViewOwnerTrainActive(base.UserState, 6);
            return View();
        }

        /// <summary>
        /// 获取用户下面工作柜，待办任务总数
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [UserRight(CheckRight = false)]
        public JsonResult TaskCount()
        {
            OperateResult result = HomeBiz.GetUserTaskCount(base.UserState.User.UserId);
            return Json(result);
        }

        [UserRight(CheckRight = false)]
        [HttpPost]
        public JsonResult LoadTopNews(int? count)
        {
            OperateResult result = new OperateResult();
            try
            {
                // When the client sends no count, five news items are used.
                if(!count.HasValue)
                    count = 5;

                string newsids = this.GetRequestFormValue("newsIds");

                // Leading and trailing commas are removed before splitting, and entries whose
                // converted value is not positive are dropped, so ",3, 5,0," gives [3, 5]; a null
                // form value makes Trim throw, and the catch turns that into an error result.
                int[] dialogids = newsids.Trim(',').Split(',').Select(i => i.Trim().ToInt()).Where(i=> i>0).ToArray();

                List<NewsViewEntity> resultlist = NewsBiz.GetTopNewsView(count.Value,dialogids);
                result.ResultObject = RenderPartialViewToString("_topNews", resultlist);
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return Json(result);
        }

        /// <summary>
        /// 省级首页下方考试列表
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        [HttpPost]
        public JsonResult LoadTopTestList(int? count)
        {
            OperateResult result = new OperateResult();
            try
            {
                if (!count.HasValue)
                    count = 6;
                // The shared _TestList partial reads its heading and "more" link from ViewBag, so
                // these must be set before rendering; LoadLesson sets its own values for
                // _LessonList.
                ViewBag.TitleName = "在线考试";
                ViewBag.ActiveLink = "/OnLineExam/Index";
                List<ProTrainManageTestEntity> resultlist = ManangeCenterBiz.ViewOwnerTestActive(base.UserState, count.Value);

                result.ResultObject = RenderPartialViewToString("_TestList", resultlist);
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return Json(result);
        }

        [UserRight(CheckRight = false)]
        [HttpPost]
        public JsonResult LoadLesson(int? count)
        {
            OperateResult result = new OperateResult();
            try
            {
                if (!count.HasValue)
                    count = 6;
                ViewBag.ActiveLink = "/OnLineTrain/Index";
                ViewBag.TitleName = "在线学习";

                List<ProTrainManageTrainEntity> resultlist = ManangeCenterBiz.ViewOwnerTrainActive(base.UserState, count.Value);

                result.ResultObject = RenderPartialViewToString("_LessonList", resultlist);
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return Json(result);
        }

        /// <summary>
        /// 我的在线考试列表页面
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        public ActionResult ExamList(int pageIndex=1, int pageSize=12)
        {
            // A missing or non-numeric catalogid leaves TryParse at 0, which falls back to the
            // root "exampaper" catalog, so the page always has a catalog to filter by.
            string catalogid = Request["catalogid"];
            long catalogIdInt = 0;
            long.TryParse(catalogid, out catalogIdInt);
            string orderby = Request["OrderFiled"];
            if (catalogIdInt == 0)
            {
                HgCatalog root = CatalogBiz.GetRootCatalog("exampaper");
                catalogIdInt = root.CatalogId;
            }
            PagedList<ProTrainManageTestEntity> testpage;
            // The request's sort key is mapped to a fixed order clause, so only these clauses ever
            // reach the query; any unknown or missing key sorts the same way as "default".
            switch (orderby)
            {
                case "new": //最新发布
                    orderby = "PaperId desc";
                    break;
                case "hot": //最多考试
                    orderby = "ExamCount desc";
                    break;
                case "default"://默认用户顺序
                    orderby = "BeginTime desc";
                    break;
                default:
                    orderby = "BeginTime desc";
                    break;
            }
            testpage=ManangeCenterBiz.GetOwnerExamViewByPaging(base.UserState, pageIndex, pageSize, catalogIdInt, orderby);
            // AJAX requests get only the list partial, so paging can add or replace items without
            // reloading the page layout.
            if (Request.IsAjaxRequest())
                return PartialView("_ExamMoreList", testpage);
            return View(testpage);
        }

        /// <summary>
        /// 在线课程列表
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        public ActionResult CourseList(int pageIndex = 1, int pageSize = 10)
        {
            string catalogid = Request["catalogid"];
            long catalogIdInt = 0;
            long.TryParse(catalogid, out catalogIdInt);
            string orderby = Request["OrderFiled"];
            // As in ExamList, a missing or invalid catalogid falls back to a root catalog, here
            // the "proactiviy" one.
            if (catalogIdInt == 0)
            {
                HgCatalog root = CatalogBiz.GetRootCatalog("proactiviy");
                catalogIdInt = root.CatalogId;
            }
            PagedList<ProTrainManageTrainEntity> testpage;
            switch (orderby)
            {
                case "new"://最新发布
                    orderby = "LessonId desc";
                    break;
                case "hot"://最多考试
                    orderby = "ExamCount desc";
                    break;
                case "default"://默认用户顺序
                    orderby = "BeginTime desc";
                    break;
                default:
                    orderby = "BeginTime desc";
                    break;
            }
            testpage = ManangeCenterBiz.GetOwnerTrainViewByPaging(base.UserState, pageIndex, pageSize, catalogIdInt, orderby);
            if (Request.IsAjaxRequest())
                return PartialView("_CourseMoreList", testpage);
            return View(testpage);
        }

        /// <summary>
        /// 加载左侧考试类别
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        public ActionResult LoadExamMenus()
        {
            OperateResult result = new OperateResult();
            try
            {
                List<HgCatalog> resultList = ManangeCenterBiz.GetExamMenu();
                result.ResultObject = RenderPartialViewToString("_ExamMenu", resultList);
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return Json(result);
        }

        /// <summary>
        /// ToList runs the query inside the using block, so the results are loaded before the
        /// container is disposed; a lazy query returned from here would fail once the context was
        /// closed.
        /// </summary>
        public static List<HgCatalog> QueryCatalogCourseByTypeName()
        {
            List<HgCatalog> listHarCourses;
            using (EntityFrameworkContainer entityFramework = new EntityFrameworkContainer())
            {
                listHarCourses = entityFramework.HgCatalog.Where(p => p.TypeCode=="proactiviy").ToList();
            }
            return listHarCourses;
        }

        [HttpPost]
        [UserRight(CheckRight = false)]
        public ActionResult GetCourseStatus()
        {
            OperateResult result = new OperateResult();
            // Two partials, the course catalog menu and five random lecturers, are joined into one
            // HTML string, so the client gets both in a single response.
            string htmlresult = RenderPartialViewToString("_CourseMenu", QueryCatalogCourseByTypeName());
            htmlresult += RenderPartialViewToString("_LessonTeacher", ResLectuerBiz.GetResLectuerTopRandom(5));
            result.ResultObject = htmlresult;
            return Json(result);
        }

        [UserRight(CheckRight = false)]
        [HttpPost]
        public ActionResult LoadTopLesson()
        {
            OperateResult result = new OperateResult();
            // Renders the five lessons returned by GetHotLesson as an HTML fragment.
            result.ResultObject = RenderPartialViewToString("_HotLesson", ResLessonBiz.GetHotLesson(5));
            return Json(result);
        }

        /// <summary>
        /// 课程详细信息
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        public ActionResult Lesson(long?id =0, int pageIndex=1, int pageSize=10)
        {
            // A null id or the default of 0 skips the lookup and renders the view with an empty
            // ProTrainViewEntity.
            if (id != null && id!=0)
            {
                ProTrainViewEntity lessonModel = ProTrainBiz.GetProTrainLessonByProTrainId(id.Value);
                if (lessonModel != null)
                {
                    // The comment page is loaded before the request type is checked, so both the
                    // full view and the AJAX partial use the same pageIndex and pageSize.
                    ViewBag.CourseList = ResReplyBiz.GetCourseList(ResplyType.Course.ToString(), lessonModel.TrainId, pageIndex, pageSize);
                    if (Request.IsAjaxRequest())
                    {
                        // AJAX requests for a found lesson return only the comment list, so moving
                        // between comment pages does not re-render the lesson.
                        return PartialView("_CourseCommentPost", (ViewBag.CourseList));
                    }
                    else
                        return View(lessonModel);
                }
                else
                {
                    // An id that matches no lesson sends the user to the SelfCenter error page
                    // instead of showing an empty lesson.
                    return RedirectToAction("SelfSysError","SelfCenter");
                }
            }
            return View(new ProTrainViewEntity());
        }

        /// <summary>
        /// 课程老师信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        public ActionResult TeacherDetail(long? id=0)
        {
            // The id must be present and non-zero; otherwise the user is sent to the same error
            // page that Lesson uses.
            if (id == null || id == 0)
            {
                return RedirectToAction("SelfSysError", "SelfCenter");
            }
            return View(ResLectuerBiz.GetResLectuerById(id.Value));
        }
    }
}
