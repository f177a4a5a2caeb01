/*
 * MVC controller for exam grades: it pages grade summaries, creates or deletes the grade rows for
 * one training/paper pair, pages the per-user grades of that pair, reads one candidate's saved
 * answer sheet from disk, and deletes or edits grades sent as JSON. Two helpers read the
 * txtCatalogIdPath, txtSearchKey and hidChoose form fields into SQLQuery conditions, and the two
 * list actions pass these to the ProTestGradeBiz paging methods. Ajax requests get a partial view
 * so a list can refresh in place, and other requests get the full view. JSON actions return an
 * OperateResult, with HasError and a message set when input is missing.
 */
using calrivan.control;
using calrivan.entity.hr;
using calrivan.entity.hr.ViewEntity;
using calrivan.model.framework;
using calrivan.model.hr;
using calrivan.tools;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace calrivan.ui.hr.PaperManage
{
    /// <summary>
    /// 考试成绩管理
    /// </summary>
    public class ProTestGradeController : BaseController
    {


        #region 1 培训计划问题查询
        /// <summary>
        /// Each form value has its single quotes doubled before it goes into a LIKE pattern, so
        /// "O'Neil" becomes O''Neil. An empty value adds no condition.
        /// </summary>
        private List<SQLQuery> GetSQLQueryList()
        {
            List<SQLQuery> collection = new List<SQLQuery>();

            string catalog = base.GetRequestFormValue("txtCatalogIdPath");
            if (!string.IsNullOrEmpty(catalog))
            {
                collection.Add(new SQLQuery(" CatalogIdPath LIKE '%{0}%'", catalog.Replace("'", "''")));
            }

            string txtSearchKey = base.GetRequestFormValue("txtSearchKey");//搜索的关键字
            string hidChoose = base.GetRequestFormValue("hidChoose");//搜索的选择项
            // Only the exact value "TrainNo" searches TrainNo. Any other value, including an empty
            // or missing field, searches TrainName.
            if (hidChoose != "TrainNo")
            {
                if (!string.IsNullOrEmpty(txtSearchKey))
                {
                    collection.Add(new SQLQuery(" TrainName like '%{0}%'", txtSearchKey.Replace("'", "''")));
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(txtSearchKey))
                {
                    collection.Add(new SQLQuery(" TrainNo like '%{0}%'", txtSearchKey.Replace("'", "''")));
                }
            }

            return collection;
        }
        #endregion


        #region 1 试卷考生管理
        /// <summary>
        /// 首页
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        public ActionResult Index(int pageIndex = 1, int pageSize = 10)
        {
            ICollection<SQLQuery> whereList = null;
            // With no form filters the list holds no conditions, and the first page of all rows is
            // returned.
            whereList = GetSQLQueryList();
            PagedList<ProTestGradeEntity> viewEntity = ProTestGradeBiz.GetProTestGradeViewByPaging(whereList, pageIndex, pageSize);

            if (Request.IsAjaxRequest())
                return PartialView("_IndexSearchPost", viewEntity);
            return View(viewEntity);
        }
        #endregion


        #region 成绩生成数据管理
        [HttpPost]
        public ActionResult CreateGrade(long? trainid = 0, long? pid = 0)
        {

            OperateResult result = new OperateResult();

            // Omitted parameters default to 0, so a request without either id is rejected here
            // before any business call.
            if (trainid == 0 || pid == 0)
            {
                result.HasError = true;
                result.Message = "参数丢失";
                return Json(result);
            }

            // The existing grade rows for this paper and training are read first and then handed,
            // with both ids, to InsertGrade, whose result goes back to the client unchanged.
            List<ProTestGrade> list = ProTestGradeBiz.QueryListProTestGrade(pid.Value, trainid.Value);
            result = ProTestGradeBiz.InsertGrade(list, (long)trainid, (long)pid);
            return Json(result);
        }
        #endregion


        #region 成绩生成数据管理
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

            // The business method takes the paper id first and the training id second, which is
            // the reverse of this action's parameter order.
            result = ProTestGradeBiz.DelProTestAnswerById((long)pid, (long)trainid);
            return Json(result);
        }
        #endregion


        #region 1 成绩管理列表


        /// <summary>
        /// Works like GetSQLQueryList but on user columns: the catalog path filters DeptIdPath, and
        /// only hidChoose "UserNo" switches the keyword search from RealName to UserCode.
        /// </summary>
        private List<SQLQuery> GetSQLQueryUserInfoList()
        {
            List<SQLQuery> collection = new List<SQLQuery>();

            string catalog = base.GetRequestFormValue("txtCatalogIdPath");
            if (!string.IsNullOrEmpty(catalog))
            {
                collection.Add(new SQLQuery(" DeptIdPath LIKE '%{0}%'", catalog.Replace("'", "''")));
            }

            string txtSearchKey = base.GetRequestFormValue("txtSearchKey");//搜索的关键字
            string hidChoose = base.GetRequestFormValue("hidChoose");//搜索的选择项
            if (hidChoose != "UserNo")
            {

                if (!string.IsNullOrEmpty(txtSearchKey))
                {
                    collection.Add(new SQLQuery(" RealName like '%{0}%'", txtSearchKey.Replace("'", "''")));
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(txtSearchKey))
                {
                    collection.Add(new SQLQuery(" UserCode like '%{0}%'", txtSearchKey.Replace("'", "''")));
                }
            }

            return collection;
        }


        /// <summary>
        /// 首页
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        public ActionResult ProExamListUser(int pageIndex = 1, int pageSize = 10, long? trainid = 0, long? paperid = 0)
        {

            ICollection<SQLQuery> whereList = null;
            whereList = GetSQLQueryUserInfoList();
            // The training and paper conditions come after the form filters, so every page is
            // limited to one training/paper pair. The ids are numbers and go in without quotes.
            whereList.Add(new SQLQuery(" ProTestGrade.TrainId={0}", trainid.ToString()));
            whereList.Add(new SQLQuery(" ProTestGrade.PaperId={0}", paperid.ToString()));


            // Both ids are put in ViewBag so the view gets the current training and paper.
            ViewBag.Trainid = trainid;
            ViewBag.paperid = paperid;

            PagedList<ProTestGradeDetailEntity> viewEntity = ProTestGradeBiz.GetProTestGradeListPaging(whereList, pageIndex, pageSize);

            if (Request.IsAjaxRequest())
                return PartialView("_IndexUserList", viewEntity);
            return View(viewEntity);

        }
        #endregion

        /// <summary>
        /// 作答数据
        /// </summary>
        public ActionResult ViewExamData(long? pid = 0, long? trainid = 0, string gradeid = "", long userid = 0)
        {

            ProTestitemViewEntity paperInfo = ProTrainBiz.GetProTrainTestByPid(trainid.Value, pid.Value);

            ViewBag.paperid = pid;
            ViewBag.trainid = trainid;
            ViewBag.gradeid = gradeid;
            ViewBag.userid = userid;
            // The paper's score rule goes to the view along with the ids.
            ViewBag.rule = paperInfo.GetScoreRule;

            return View(paperInfo);
        }


        /// <summary>
        /// 加载考生试卷
        /// </summary>
        public ActionResult LoadExamData(long? pid = 0, long? trainid = 0, string gradeid = "", long userid = 0)
        {

            long tid = (long)trainid;
            ProTestitemViewEntity paperInfo = ProTrainBiz.GetProTrainTestByPid((long)trainid, (long)pid);
            OperateResult result = new OperateResult();

            // All four values are required. An empty gradeid or any id of zero returns the same
            // "参数丢失" error.
            if (string.IsNullOrEmpty(gradeid) || pid == 0 || trainid == 0 || userid == 0)
            {
                result.HasError = true;
                result.Message = "参数丢失";
                return Json(result);
            }

            // gradeid becomes the file name. A value with characters that are invalid in file
            // names, such as a path separator, is rejected, so it cannot add directories to the
            // path.
            if (gradeid.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                result.HasError = true;
                result.Message = "参数丢失";
                return Json(result);
            }

            // For trainid 5, pid 7, userid 9 and gradeid "abc", this gives
            // {EnterpricePhysicalPath}/UserExam/5/7/9/abc.xml.
            string pathFile = string.Format("{0}/UserExam/{1}/{2}/{3}/{4}.xml", WebSite.EnterpricePhysicalPath, trainid, pid, userid, gradeid);

            if (System.IO.File.Exists(pathFile))
            {
                // When the file exists, the result is whatever ReadUserPaperXml returns for it. A
                // missing file gives an error that tells the user the paper is lost.
                result = ResExamBiz.ReadUserPaperXml(pathFile);
            }
            else
            {
                result.HasError = true;
                result.Message = "考生试卷已丢失，请联系管理员";
                return Json(result);
            }

            return Json(result);
        }



        #region 成绩管理
        /// <summary>
        /// Shape of each element posted to DelGrade, for example [{"id":"12"},{"id":"15"}]. By
        /// default Newtonsoft matches the id property name case-insensitively.
        /// </summary>
        public class Gradeid
        {
            public string id { get; set; }
        }
        /// <summary>
        /// 删除成绩
        /// </summary>
        [HttpPost]
        public ActionResult DelGrade(string gradeList = "")
        {

            if (string.IsNullOrEmpty(gradeList))
            {
                return Json(new OperateResult() { HasError = true, Message = "参数不能为空!" });
            }
            List<Gradeid> gdl = JsonConvert.DeserializeObject<List<Gradeid>>(gradeList);

            // Only the id strings go to the business layer, as an array, together with the current
            // UserState.
            return Json(ProTestGradeBiz.DelGradeidlist(gdl.Select(p => p.id).ToArray(), this.UserState));
        }

        #endregion

        #region  成绩档案编辑
        /// <summary>
        /// 编辑成绩档案
        /// </summary>
        [HttpPost]
        public ActionResult EditGradeInfo(string postData = "")
        {

            if (string.IsNullOrEmpty(postData))
            {
                return Json(new OperateResult() { HasError = true, Message = "参数不能为空!" });
            }
            try
            {
                // Any exception, whether it comes from deserialization or from
                // OpeateProTestListGrade, is turned into the "参数序列化失败!" error.
                List<ProTestGrade> gdlist = JsonConvert.DeserializeObject<List<ProTestGrade>>(postData);
                return Json(ProTestGradeBiz.OpeateProTestListGrade(gdlist, this.UserState));
            }
            catch (Exception)
            {
                return Json(new OperateResult() { HasError = true, Message = "参数序列化失败!" });
            }
        }
        #endregion





    }
}
