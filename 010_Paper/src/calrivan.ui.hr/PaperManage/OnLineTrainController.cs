/*
 * Serves an online training lesson page and the AJAX calls made from it. Index looks up the lesson
 * for a project item and opens a grade record through StartStudyInit. It then formats the user's
 * note play times as hh:mm:ss using zero, reads the lesson's .shtml content, and loads the comment
 * and question lists. AJAX requests get a partial list; other requests get a history entry and the
 * full view. UpdateStudyHour, EditNote and DeleteNoteById pass posted data and the current
 * UserState to the business layer and return its result as JSON.
 */
using System;
using System.Web.Mvc;
using System.Collections.Generic;
using calrivan.tools;
using calrivan.model.framework;
using calrivan.model.hr;
using calrivan.entity.hr.ViewEntity;
using calrivan.entity.hr;
using calrivan.control;
using System.Web;
using calrivan.entity.framework;
namespace calrivan.ui.hr.PaperManage
{
    public class OnLineTrainController : BaseController
    {
        
        [UserRight(CheckRight = false)]
        public ActionResult Index(string TypeCode,long? id=0, int pageIndex = 1, int pageSize = 10)
        {
            // Both null and 0 mean no item was given, so the view is rendered without a model.
            if (id != 0 && id != null)
            {
                ProTrainViewEntity plv = ProTrainBiz.GetProTrainLessonByProItemId((long)id, false, true);
                if (plv != null)
                {
                    OperateResult init = StartStudyInit(plv.TrainId, plv.LessonId, plv.Integral); //首先新建学习记录
                    long ProTrainGradeId = 0;
                    // If initialisation reports an error, the grade id stays 0 and is still handed
                    // to the view.
                    if (!init.HasError)
                    {
                        ProTrainGradeId = Convert.ToInt64(init.GetValue("TrainGradeId"));
                    }
                    this.ViewBag.protrainGradeid = ProTrainGradeId;
                    List<HgNote> NoteList = ProTrainDetailBiz.GetNoteList((int)plv.LessonId, UserState);//获取笔记列表
                    //转换笔记时间
                    foreach (HgNote h in NoteList)
                    {
                        if (!string.IsNullOrEmpty(h.PlayTime))
                        {
                            int hour = 0, minute = 0;
                            // PlayTime holds seconds as a numeric string and is rounded to whole
                            // seconds, for example "3725.4" becomes 3725.
                            int sectime = int.Parse(Math.Round(Convert.ToDouble(h.PlayTime)).ToString());
                            // Worked case: 3725 seconds gives minute 62 and second 5; since 62
                            // exceeds 60, hour becomes 1 and minute 2, giving "01:02:05".
                            if (sectime > 60)
                            {
                                minute = Convert.ToInt32(sectime / 60);
                                sectime = Convert.ToInt32(sectime % 60);
                                if (minute > 60)
                                {
                                    hour = Convert.ToInt32(minute / 60);
                                    minute = Convert.ToInt32(minute % 60);
                                }
                            }
                            h.PlayTime = zero(hour) + ":" + zero(minute) + ":" + zero(sectime);
                        }
                        else
                        {
                            // A note without a play time gets "0" instead of the hh:mm:ss form.
                            h.PlayTime = "0";
                        }
                    }
                    this.ViewBag.listnote = NoteList;
                    // The lesson content sits under the application root, in a folder for the
                    // current enterprise code, in a file named by LessonId.
                    string path = System.Web.HttpRuntime.AppDomainAppPath + "UploadFiles\\" + WebSite.CurrentEnterpriseCode + "\\RsLesson\\" + plv.LessonId + ".shtml";
                    this.ViewBag.Content = FileOperate.ReadFile(path);
                    this.ViewBag.CourseList = ResReplyBiz.GetCourseList(ResplyType.Comment.ToString(),plv.TrainId,pageIndex,pageSize);
                    this.ViewBag.QuestionList = ResReplyBiz.GetCourseList("Question",plv.TrainId,pageIndex,pageSize);

                    // A null TypeCode counts as course remarks. Any other value serves the
                    // question list to AJAX requests, and a non-AJAX request falls through to the
                    // full view.
                    if (TypeCode == ResplyType.CourseRemark.ToString() || TypeCode == null)
                    {
                        //异步
                        if (this.Request.IsAjaxRequest())
                        {
                            return PartialView("_CourseCommentPost", ViewBag.CourseList);
                        }
                    }
                    else
                    {
                        //异步
                        if (this.Request.IsAjaxRequest())
                        {
                            return PartialView("_CourseCommentPost", ViewBag.QuestionList);
                        }
                    }
                  // Only non-AJAX requests reach this line, so paging the lists by AJAX adds no
                  // history record.
                  init= ProHistoryRecordBiz.AddHistoryRecord(plv.LessonName, "Train", (int)plv.LessonId, UserState);
                }
                // If no lesson was found, plv is null here and the view gets a null model.
                return View(plv);
            }
            return View();
        }
        

        //转换累计学习时间
        public string zero(int i)
        {
            // Pads single-digit values to two digits: 5 gives "05", while 12 stays "12".
            if (i < 10)
            {
                return "0" + i.ToString();
            }
            else
            {
                return i.ToString();
            }
        }
       
        /// <summary>
        /// 课程学习开始初始化
        /// </summary>
         public OperateResult StartStudyInit(long TrainId=0,long LessonId=0,decimal earnIntegral=0)
         {
             // Begin and create times are both set to now. The caller reads "TrainGradeId" from
             // the result that InitProTrainGrade returns.
             OperateResult res = new OperateResult();
             ProTrainGrade pgLog = new ProTrainGrade();
             pgLog.TrainId = TrainId;
             pgLog.LessonId = LessonId;
             pgLog.BeginTime = DateTime.Now;
             pgLog.EarnIntegral = earnIntegral;
             pgLog.CreateTime = DateTime.Now;
             res = ProTrainGradeBiz.InitProTrainGrade(pgLog, this.UserState);
             return res;
         }

         /// <summary>
         /// 更新学习时长
         /// </summary> 
         [HttpPost]
         [UserRight(CheckRight=false)]
         public ActionResult UpdateStudyHour(ProTrainGradeDetail detail,long? StatusCode=0)
         {
             // StatusCode defaults to 0 when absent and is passed on with the posted detail and
             // the current user.
             return Json(ProTrainDetailBiz.OpeateProTrainGradeDetail(detail,(long)StatusCode,UserState));
         }

         /// <summary>
         /// 编辑笔记
         /// </summary> 
         [HttpPost]
         [UserRight(CheckRight = false)]
         public JsonResult EditNote(string content, int LessionId, string playtime)
         {

             // The note saved for the current user is returned to the caller as JSON.
             HgNote objnote = ProTrainDetailBiz.EditNote(content, LessionId, playtime, UserState);
             return Json(objnote);
         }
        /// <summary>
        /// 删除笔记
        /// </summary> 
         [HttpPost]
         [UserRight(CheckRight = false)]
         public JsonResult DeleteNoteById(int Id)
         {
             OperateResult res = new OperateResult();
             // The business layer's result replaces the empty OperateResult created above.
             res = ProTrainDetailBiz.DeleteNoteById(Id,UserState);
             return Json(res);
         }

    }
}
