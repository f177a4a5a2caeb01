/*
 * Handles judging of submitted exam papers: it lists the papers created by the logged-in user,
 * lists the examinees of one paper, shows a paper and loads an examinee's stored answers, and
 * accepts either manual per-question judgments or an automatic rescoring by rule. Each examinee's
 * answer sheet is an XML file whose path is built the same way in LoadExamData, PostJudgeScore and
 * AutoPostJudgeScore from the site root, train id, paper id, user id and grade id. Both scoring
 * actions rebuild a ProTestGrade through GetJudgeGrade and hand it to ProTestGradeBiz, each step
 * running only when the previous one reported no error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using calrivan.control;
using calrivan.entity.framework;
using calrivan.entity.hr;
using calrivan.entity.hr.ViewEntity;
using calrivan.model.framework;
using calrivan.model.hr;
using calrivan.tools;
using Newtonsoft.Json;

namespace calrivan.ui.hr.PaperManage
{
    /// <summary>
    /// Pro试卷管理
    /// </summary>
    public class ProTestJudgeController : BaseController
    {

        #region 生成SQL查询Where条件语句 +List<SQLQuery> GetSQLQueryList()
        /// <summary>
        /// 生成SQL查询Where条件语句
        /// </summary>
        private List<SQLQuery> GetSQLQueryList()
        {
            // Each entry pairs a WHERE fragment holding one {0} placeholder with the posted value
            // to fill it.
            List<SQLQuery> sqlQueryList = new List<SQLQuery>();
            //1.树形目录ID
            string CatalogIdPath = GetRequestFormValue("txtCatalogIdPath");
            if (!string.IsNullOrEmpty(CatalogIdPath))
            {
                // LIKE with wildcards on both sides matches any catalog path that contains the
                // posted value anywhere.
                sqlQueryList.Add(new SQLQuery(" CatalogIdPath LIKE '%{0}%'", CatalogIdPath));
            }

            //2.查询关键词
            string SearchKey = GetRequestFormValue("txtSearchKey");

            //3.查询类型
            string choose = GetRequestFormValue("hidChoose");

            // Any value other than "TrainNo", including an empty one, makes the keyword search the
            // training name.
            if (choose != "TrainNo")
            {
                if (!string.IsNullOrEmpty(SearchKey))
                {
                    sqlQueryList.Add(new SQLQuery(" TrainName like '%{0}%'", SearchKey));
                }

            }
            else
            {

                if (!string.IsNullOrEmpty(SearchKey))
                {
                    sqlQueryList.Add(new SQLQuery(" TrainNo like '%{0}%'", SearchKey));
                }


            }
            //添加当前登录用户ID为查询条件
            sqlQueryList.Add(new SQLQuery(" ProTrain.Creator={0}", UserState.User.UserId.ToString()));
            // The creator condition is always appended, so the list is never empty and the page
            // only ever shows trainings created by the current user.
            return sqlQueryList;

        }
        #endregion

        /// <summary>
        /// 首页页面
        /// </summary>

        public ActionResult Index(int pageIndex = 1, int pageSize = 10)
        {
            List<SQLQuery> sqlQueryList = null;
            // Filters come from the posted search form, so a plain GET with no form values yields
            // only the creator condition.
            sqlQueryList = GetSQLQueryList();
            PagedList<PropaperEntity> pagelist = ProGradeBiz.GetProTrainPaperViewByPaging(sqlQueryList, pageIndex, pageSize);
            // Ajax searches and paging refresh just the result table through the partial view;
            // other requests get the full page.
            if (this.Request.IsAjaxRequest()) //ajax请求
            {
                return this.PartialView("_IndexSearchPost", pagelist);
            }
            return this.View(pagelist);
        }


        #region 生成SQL查询Where条件语句 +List<SQLQuery> GetSQLQueryUserInfoList()
        /// <summary>
        /// 生成SQL查询Where条件语句
        /// </summary>
        private List<SQLQuery> GetSQLQueryUserInfoList()
        {
            // Same shape as GetSQLQueryList but over user columns, and without a creator
            // condition.
            List<SQLQuery> sqlQueryList = new List<SQLQuery>();
            //1.树形目录ID
            string CatalogIdPath = GetRequestFormValue("txtCatalogIdPath");
            if (!string.IsNullOrEmpty(CatalogIdPath))
            {
                sqlQueryList.Add(new SQLQuery(" DeptIdPath LIKE '%{0}%'", CatalogIdPath));
            }

            //2.查询关键词
            string SearchKey = GetRequestFormValue("txtSearchKey");

            //3.查询类型
            string choose = GetRequestFormValue("hidChoose");

            // Searching by RealName is the default; only "UserNo" switches to UserCode.
            if (choose != "UserNo")
            {
                if (!string.IsNullOrEmpty(SearchKey))
                {
                    sqlQueryList.Add(new SQLQuery(" RealName like '%{0}%'", SearchKey));
                }

            }
            else
            {

                if (!string.IsNullOrEmpty(SearchKey))
                {
                    sqlQueryList.Add(new SQLQuery(" UserCode like '%{0}%'", SearchKey));
                }


            }

            return sqlQueryList;

        }
        #endregion

        [UserRight(CheckRight = false)]
        public ActionResult ProExamUser(int pageIndex = 1, int pageSize = 10, long? trainid = 0, long? paperid = 0)
        {
            List<SQLQuery> sqlQueryList = null;
            sqlQueryList = GetSQLQueryUserInfoList();
            // trainid and paperid default to 0, so a request without them filters on id 0.
            sqlQueryList.Add(new SQLQuery(" ProTestGrade.TrainId={0}", trainid.ToString()));
            sqlQueryList.Add(new SQLQuery(" ProTestGrade.PaperId={0}", paperid.ToString()));
            // The ids are kept in ViewBag so the view can carry them into its later requests.
            ViewBag.Trainid = trainid;
            ViewBag.paperid = paperid;
            PagedList<ProExamUserList> pagelist = ProGradeBiz.GetProTrainPaperUserListViewByPaging(sqlQueryList, pageIndex, pageSize);
            if (this.Request.IsAjaxRequest()) //ajax请求
            {
                return this.PartialView("_IndexUserList", pagelist);
            }
            return this.View(pagelist);
        }

        [UserRight(CheckRight = false)]
        public ActionResult UpdateExamData(long? pid = 0, long? trainid = 0, string gradeid = "", long userid = 0)
        {
            //获取试卷详细
            ProTestitemViewEntity model = ProTrainBiz.GetProTrainTestByPid(trainid.Value, pid.Value);
            ViewBag.paperid = pid;
            ViewBag.trainid = trainid;
            ViewBag.gradeid = gradeid;
            ViewBag.userid = userid;

            // The paper's score rule is handed to the view along with the paper model.
            ViewBag.rule = model.GetScoreRule;
            return View(model);

        }

        [UserRight(CheckRight = false)]
        public ActionResult LoadExamData(long? pid = 0, long? trainid = 0, string gradeid = "", long userid = 0)
        {
            ProTestitemViewEntity model = ProTrainBiz.GetProTrainTestByPid(trainid.Value, pid.Value);
            OperateResult opResult = new OperateResult();
            // Zero and empty values are the parameter defaults, so they stand for a missing
            // argument.
            if (string.IsNullOrEmpty(gradeid) || pid == 0 || trainid == 0 || userid == 0)
            {
                opResult.HasError = true;
                opResult.Message = "参数丢失";
                return Json(opResult);
            }

            // Example: site root R, trainid 5, pid 7, userid 9, gradeid "abc" gives
            // R/UserExam/5/7/9/abc.xml; Path.GetFileName keeps only the last segment of gradeid,
            // so "x/abc" also yields abc.xml.
            string spath = string.Format("{0}/UserExam/{1}/{2}/{3}/{4}.xml",
               WebSite.EnterpricePhysicalPath, trainid, pid, userid, Path.GetFileName(gradeid));
            // The answer sheet must already exist; it is not created here.
            if (System.IO.File.Exists(spath))
            {
                //加载用户试卷数据
                opResult = ResExamBiz.ReadUserPaperXml(spath);

            }
            else
            {
                opResult.HasError = true;
                opResult.Message = "考生试卷已丢失，请联系管理员";
                return Json(opResult);

            }

            return Json(opResult);
        }

        [HttpPost]
        [UserRight(CheckRight = false)]
        public ActionResult PostJudgeScore(long? userid = 0, long? trainid = 0, string gradeid = "", long? pid = 0, string datalist = "")
        {
           

            OperateResult opResult = new OperateResult();

            // datalist carries the judged answers as JSON and is required in addition to the ids.
            if (string.IsNullOrEmpty(datalist) || string.IsNullOrEmpty(gradeid) || userid == 0 || trainid == 0 || pid == 0)
            {
                opResult.HasError = true;
                opResult.Message = "参数丢失";
                return Json(opResult);
            }

            string spath = string.Format("{0}/UserExam/{1}/{2}/{3}/{4}.xml",
                WebSite.EnterpricePhysicalPath, trainid, pid, userid, Path.GetFileName(gradeid));

            //解析题目
            List<UserAnserJudge> datajudge = JsonConvert.DeserializeObject<List<UserAnserJudge>>(datalist);
            // The grade is computed from the posted judgments before anything is written, so the
            // stored sheet and the grade record come from the same list.
            ProTestGrade gmodel = GetJudgeGrade(datajudge, gradeid, trainid, pid, userid);
            //保存试卷
            opResult = ResExamBiz.SaveJudgeUserAnswer(spath, datajudge);
            // Writing the judged answers to the database happens only once the XML sheet was saved
            // without error.
            if (!opResult.HasError)
            {
                opResult = ResExamBiz.Stringsql(datajudge, gradeid);
            }

            // The grade record is updated last, and only if both earlier steps succeeded;
            // otherwise their error result is returned.
            if (!opResult.HasError)
                opResult= ProTestGradeBiz.OpeateProTestUserGrade(gmodel, this.UserState);
            return Json(opResult);
        }

        /// <summary>
        /// 按答题卡各题的评分算出成绩：得分、正确率、是否通过
        /// </summary>
        private static ProTestGrade GetJudgeGrade(List<UserAnserJudge> datajudge, string gradeid, long? trainid, long? pid, long? userid)
        {
            //重新计算分数
            int rights = datajudge.Where(p => p.JudgeResult == "right").Count();
            // Every entry counts toward the total, whatever its JudgeResult.
            int totalnum = datajudge.Count;

            decimal rate=new decimal();
            // Guards the division when the list is empty; with no right answers the rate stays 0.
            // Example: 3 "right" of 4 entries gives 0.75.
            if (totalnum > 0 && rights != 0)
            {
                rate = (decimal)rights / totalnum;
            }
            //或得全部得分
           
            decimal gradescore = datajudge.Sum(p => p.JudgeScore);

            ProTestGrade gmodel = new ProTestGrade();
            gmodel.GradeRate = rate;
            gmodel.GradeScore = gradescore;
            gmodel.GradeId = gradeid;
            // Marks the grade record as having its answers saved to the database.
            gmodel.HasSaveAnswerToDb = "Y";
            gmodel.PaperId = pid.Value;
            
            // Passing needs the summed score to reach the paper's PassGradeScore; e.g. 60 against
            // a pass mark of 60 counts as passed.
            gmodel.IsPass = gradescore >= ProTrainBiz.GetProTrainTestByPid(trainid.Value, pid.Value).PassGradeScore ? "Y" : "N";
            gmodel.TrainId = trainid.Value;
            gmodel.AccountId = userid.Value;
            gmodel.LastUpdateTime = DateTime.Now;
            return gmodel;
        }

        [HttpPost]
        [UserRight(CheckRight = false)]
        public ActionResult AutoPostJudgeScore(long? userid = 0, long? trainid = 0, string gradeid = "", long? pid = 0, string rule = "")
        {
            OperateResult opResult = new OperateResult();

            // rule is the score rule as JSON and is required in addition to the ids.
            if ( string.IsNullOrEmpty(rule)||string.IsNullOrEmpty(gradeid) || userid == 0 || trainid == 0 || pid == 0)
            {
                opResult.HasError = true;
                opResult.Message = "参数丢失";
                return Json(opResult);
            }

            // Same answer sheet path as in LoadExamData and PostJudgeScore.
            string spath = string.Format("{0}/UserExam/{1}/{2}/{3}/{4}.xml",
                WebSite.EnterpricePhysicalPath, trainid, pid, userid, Path.GetFileName(gradeid));

            //解析规则
            ScoreRule datarule = JsonConvert.DeserializeObject<ScoreRule>(rule);

            //重新计算分数
            opResult = ResExamBiz.AutoSaveUserAnswer(datarule, spath);
            // AutoSaveUserAnswer rescores the sheet in the XML file, so the new scores are read
            // back from that file before grading.
            if (!opResult.HasError)
            {
                //按答题卡的新得分更新成绩与是否通过
                string message;
                List<UserAnserJudge> datajudge = ResExamBiz.GetUserAnswer(spath, out message);
                // Reuses GetJudgeGrade so automatic and manual judging derive rate, score and pass
                // status the same way.
                opResult = ProTestGradeBiz.OpeateProTestUserGrade(GetJudgeGrade(datajudge, gradeid, trainid, pid, userid), this.UserState);
            }
            return Json(opResult);
        }

    }
}
