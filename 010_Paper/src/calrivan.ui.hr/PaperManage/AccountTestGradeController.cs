/*
 * Serves the exam grade administration pages: it pages through grade summaries, generates or
 * removes level grades for a train and paper, and lists examinees who did and did not sit a paper.
 * It also shows a candidate's saved answer sheet and deletes or edits grade levels. Three private
 * helpers read the search form fields txtCatalogIdPath, txtSearchKey and hidChoose into lists of
 * SQLQuery conditions, which the listing actions pass to ProTestGradeBiz along with paging values.
 * Listing actions answer Ajax requests with a partial view and other requests with a full view of
 * the same page model. The changing actions accept POST only, check their inputs and return an
 * OperateResult as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using calrivan.control;
using calrivan.tools;
using calrivan.model.hr;
using calrivan.model.framework;
using calrivan.entity.framework;
using calrivan.entity.hr.ViewEntity;
using System.IO;
using calrivan.entity.hr;
using Newtonsoft.Json;

namespace calrivan.ui.hr.PaperManage
{
    /// <summary>
    /// 考试管理
    /// </summary>
    public class AccountTestGradeController : BaseController   
    {
        #region 考试分数管理

        #region 获取查询条件
        /// <summary>
        /// 产生SQLQuery列表
        /// </summary>
        /// <returns></returns>
        private List<SQLQuery> GetSQLQueryList()
        {
            // Conditions are added only for non-empty form values, so an empty search form
            // produces an empty list and no filtering conditions.
            List<SQLQuery> sql = new List<SQLQuery>();
            // Apostrophes are doubled before the value goes inside the quoted LIKE pattern, so a
            // path such as a'b becomes a''b and stays within the string literal.
            string sCatalogIdPath = GetRequestFormValue("txtCatalogIdPath").Replace("'", "''");
            if (!string.IsNullOrEmpty(sCatalogIdPath))
            {
                sql.Add(new SQLQuery(" CatalogIdPath LIKE '%{0}%'", sCatalogIdPath));
            }
            string sSearchKey = GetRequestFormValue("txtSearchKey").Replace("'", "''");
            // hidChoose picks the searched column: only the exact value TrainNo searches train
            // numbers, and any other value, including empty, searches train names; for example key
            // abc with hidChoose empty adds a TrainName like '%abc%' condition.
            string sChoose = GetRequestFormValue("hidChoose");
            //根据班次号码或者班次名称进行查询
            if (sChoose == "TrainNo")
            {
                if (!string.IsNullOrEmpty(sSearchKey))
                {
                    sql.Add(new SQLQuery(" TrainNo like '%{0}%'", sSearchKey));
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(sSearchKey))
                {
                    sql.Add(new SQLQuery(" TrainName like '%{0}%'", sSearchKey));
                }
            }
            return sql;

        }
        #endregion
        public ActionResult Index(int pageIndex = 1, int pageSize = 10)
        {
            List<SQLQuery> sql = null;
            sql = GetSQLQueryList();
            var gradePage = ProTestGradeBiz.GetProTestGradeViewByPaging(sql, pageIndex, pageSize);
            // Ajax calls get only the _IndexSearchPost partial, while a normal request gets the
            // full view over the same paged result.
            if (Request.IsAjaxRequest())
            {
                return PartialView("_IndexSearchPost", gradePage);
            }
            return View(gradePage);
        }
        #endregion
        #region 生成等级成绩

        /// <summary>
        /// 初始化生成等级成绩
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ActionResult CreateGrade(long? trainid = 0, long? pid = 0)
        {
            OperateResult result = new OperateResult();
            // Zero is the default for both parameters, so leaving either one out returns the
            // missing-parameter error without touching any data.
            if (trainid == 0 || pid == 0)
            {
                result.HasError = true;
                result.Message = "参数丢失";
            }
            else
            {
                // Grade rows for the paper and train are loaded first and then handed to
                // InsertGrade with the same ids; the query takes paper then train, while
                // InsertGrade takes train then paper.
                List<ProTestGrade> gradeList = ProTestGradeBiz.QueryListProTestGrade(pid.Value, trainid.Value);
                result = ProTestGradeBiz.InsertGrade(gradeList, trainid.Value, pid.Value);
            }
            return Json(result);
        }
        /// <summary>
        /// 删除生成的等级成绩
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ActionResult DelCreateGrade(long? trainid = 0, long? pid = 0)
        {
            OperateResult result = new OperateResult();
            if (trainid == 0 || pid == 0)
            {
                result.HasError = true;
                result.Message = "参数丢失";
                return Json(result);
            }
            // The ids are cast to long only after the zero check, and the OperateResult from
            // DelProTestAnswerById is returned unchanged.
            result = ProTestGradeBiz.DelProTestAnswerById((long)pid, (long)trainid);
            return Json(result);
        }
        #endregion 初始化生成等级成绩

        #region 考试人员管理
        /// <summary>
        /// 获取考试人员条件查询
        /// </summary>
        /// <returns></returns>
        private List<SQLQuery> GetSQLQueryUserInfoList()
        {
            List<SQLQuery> sql = new List<SQLQuery>();
            string sCatalogIdPath = GetRequestFormValue("txtCatalogIdPath").Replace("'", "''");
            if (!string.IsNullOrEmpty(sCatalogIdPath))
            {
                // The catalog path from the form is matched against the department path column
                // here, not a catalog path.
                sql.Add(new SQLQuery(" DeptIdPath LIKE '%{0}%'", sCatalogIdPath));
            }
            string sSearchKey = GetRequestFormValue("txtSearchKey").Replace("'", "''");
            // Only hidChoose equal to UserNo searches UserCode; any other value searches RealName.
            string sChoose = GetRequestFormValue("hidChoose");
            //根据人员编号或者人员名称进行查询
            if (sChoose == "UserNo")
            {
                if (!string.IsNullOrEmpty(sSearchKey))
                {
                    sql.Add(new SQLQuery(" UserCode like '%{0}%'", sSearchKey));
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(sSearchKey))
                {
                    sql.Add(new SQLQuery(" RealName like '%{0}%'", sSearchKey));
                }
            }
            return sql;

        }

        /// <summary>
        /// 考试人员查询
        /// </summary>
        /// <returns></returns>
        public ActionResult ProExamListUser(int pageIndex = 1, int pageSize = 10, long? trainid = 0, long? paperid = 0)
        {
            List<SQLQuery> sql = null;
            sql = GetSQLQueryUserInfoList();
            // Train and paper are always added as conditions qualified by the ProTestGrade table;
            // appending an empty string turns each id into text for the placeholder.
            sql.Add(new SQLQuery(" ProTestGrade.TrainId={0}", trainid + ""));
            sql.Add(new SQLQuery(" ProTestGrade.PaperId={0}", paperid + ""));
            // The ids go into ViewBag so the returned view can reuse them; the keys Trainid and
            // paperid differ in case and must match what the view reads.
            ViewBag.Trainid = trainid;
            ViewBag.paperid = paperid;
            var userpage = ProTestGradeBiz.GetProTestGradeListPaging(sql, pageIndex, pageSize);
            if (Request.IsAjaxRequest())
            {
                return PartialView("_IndexUserList", userpage);
            }
            return View(userpage);
        }

        #region 考试重做
        /// <summary>
        /// 查看考试详情
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="trainid"></param>
        /// <param name="gradeid"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        public ActionResult ViewExamData(long? pid = 0, long? trainid = 0, string gradeid = "", long userid = 0)
        {
            var paper = ProTrainBiz.GetProTrainTestByPid((long)trainid, (long)pid);
            ViewBag.paperid = pid;
            ViewBag.trainid = trainid;
            ViewBag.gradeid = gradeid;
            ViewBag.userid = userid;
            // GetScoreRule from the loaded train test is exposed to the view as rule, alongside
            // the four request values.
            ViewBag.rule = paper.GetScoreRule;
            return View(paper);
        }
        /// <summary>
        /// 获取考试详情
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="trainid"></param>
        /// <param name="gradeid"></param>
        /// <returns></returns>
        public ActionResult LoadExamData(long? pid = 0, long? trainid = 0, string gradeid = "", long userid = 0)
        {
            var paper = ProTrainBiz.GetProTrainTestByPid(trainid.Value, pid.Value);
            OperateResult result = new OperateResult();
            // All four values are required: an empty gradeid or any zero id returns the
            // missing-parameter error.
            if (string.IsNullOrEmpty(gradeid) || pid == 0 || trainid == 0 || userid == 0)
            {
                result.HasError = true;
                result.Message = "参数丢失";
                return Json(result);
            }
            // Path.GetFileName keeps only the last segment of gradeid; for example trainid 5, pid
            // 7, userid 9 and gradeid g1 give {site path}/UserExam/5/7/9/g1.xml.
            string filePath = string.Format("{0}/UserExam/{1}/{2}/{3}/{4}.xml", WebSite.EnterpricePhysicalPath, trainid, pid, userid, Path.GetFileName(gradeid));
            // A missing file is reported as a lost exam paper; otherwise ReadUserPaperXml builds
            // the result from that file.
            if (System.IO.File.Exists(filePath))
            {
                result = ResExamBiz.ReadUserPaperXml(filePath);
            }
            else
            {
                result.HasError = true;
                result.Message = "考生试卷已丢失，请联系管理员";
                return Json(result);
            }
            return Json(result);
        }
        #endregion 考试重做

        #region 考试等级管理
        /// <summary>
        /// 删除考试等级项
        /// </summary>
        /// <param name="gradeList"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult DelGrade(string gradeList = "")
        {
            if (string.IsNullOrEmpty(gradeList))
            {
                return Json(new OperateResult { HasError = true, Message = "参数不能为空!" });
            }
            // gradeList must be a JSON array of objects with an id property; for example
            // [{"id":"12"},{"id":"15"}] becomes the array 12, 15 passed with the current
            // UserState.
            var gradeids = JsonConvert.DeserializeObject<List<Gradeid>>(gradeList);
            return Json(ProTestGradeBiz.DelGradeidlist(gradeids.Select(p => p.id).ToArray(), UserState));
        }
        /// <summary>
        /// 修改考试等级
        /// </summary>
        /// <param name="postData"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult EditGradeInfo(string postData = "")
        {
            if (string.IsNullOrEmpty(postData))
            {
                return Json(new OperateResult { HasError = true, Message = "参数不能为空!" });
            }
            // postData must be a JSON array of ProTestGrade objects, and the whole list goes to
            // OpeateProTestListGrade in one call with the current UserState.
            var gradeList = JsonConvert.DeserializeObject<List<ProTestGrade>>(postData);
            return Json(ProTestGradeBiz.OpeateProTestListGrade(gradeList, UserState));
        }
        #endregion 考试等级管理

        #endregion 考试分数管理

        #region 未考用户查询
        /// <summary>
        /// 获取查询条件
        /// </summary>
        /// <returns></returns>
        private List<SQLQuery> GetSQLQueryProNoExamListUser()
        {
            // Builds the same department and user conditions as GetSQLQueryUserInfoList, with no
            // train or paper condition added.
            List<SQLQuery> sql = new List<SQLQuery>();
            string sCatalogIdPath = GetRequestFormValue("txtCatalogIdPath").Replace("'", "''");
            if (!string.IsNullOrEmpty(sCatalogIdPath))
            {
                sql.Add(new SQLQuery(" DeptIdPath LIKE '%{0}%'", sCatalogIdPath));
            }
            string sSearchKey = GetRequestFormValue("txtSearchKey").Replace("'", "''");
            string sChoose = GetRequestFormValue("hidChoose");
            //根据人员编号或者人员名称进行查询
            if (sChoose == "UserNo")
            {
                if (!string.IsNullOrEmpty(sSearchKey))
                {
                    sql.Add(new SQLQuery(" UserCode like '%{0}%'", sSearchKey));
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(sSearchKey))
                {
                    sql.Add(new SQLQuery(" RealName like '%{0}%'", sSearchKey));
                }
            }
            return sql;

        }
        /// <summary>
        /// 未考人员查询
        /// </summary>
        /// <returns></returns>
        [UserRight(ReplaceAction = "ProExamListUser")]
        public ActionResult ProNoExamListUser(int pageIndex = 1, int pageSize = 10, long? trainid = 0, long? paperid = 0)
        {
            List<SQLQuery> sql = null;
            sql = GetSQLQueryProNoExamListUser();
            ViewBag.Trainid = trainid;
            ViewBag.paperid = paperid;
            //列表查询
            var userpage = ProTestGradeBiz.GetProTestGradeNoGetListPaging(sql, pageIndex, pageSize, (long)paperid, (long)trainid);
            if (Request.IsAjaxRequest())
            {
                return PartialView("_IndexNoExamUser", userpage);
            }
            return View(userpage);
        }
        #endregion

        /// <summary>
        /// 考试等级ID
        /// </summary>
        public class Gradeid
        {
            /// <summary>
            /// Holds one grade id read from the DelGrade JSON; it stays a string and is forwarded
            /// as is in the id array.
            /// </summary>
            public string id { get; set; }
        }
    }
}
