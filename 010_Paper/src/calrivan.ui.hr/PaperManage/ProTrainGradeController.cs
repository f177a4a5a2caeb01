/*
 * Serves the training grade pages: it lists lesson trainings filtered by search fields, returns
 * per-lesson study progress counts as JSON, and pages through users who have or have not studied
 * one training lesson. Filters are built as lists of SQLQuery fragments from posted form values,
 * with single quotes doubled in free-text values, and passed with paging arguments to
 * ProTrainGradeBiz. Each list action returns a partial view for Ajax requests, so a search can
 * refresh only the list, and a full view otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using calrivan.model.framework;
using calrivan.control;
using calrivan.entity.hr;
using calrivan.model.hr;
using calrivan.tools;
using calrivan.entity.hr.ViewEntity;
using Newtonsoft.Json;
using calrivan.entity.framework;

namespace calrivan.ui.hr.PaperManage
{
    public class ProTrainGradeController : BaseController
    {
        //获取搜索查询条件
        private List<SQLQuery> GetSQLQueryList()
        {
            List<SQLQuery> list = new List<SQLQuery>();
            // Free-text values are escaped because they are placed inside quoted LIKE patterns
            // below.
            string Textbox1Val = EscapeSqlValue(GetRequestFormValue("txtCatalogIdPath"));
            string KeyVal = EscapeSqlValue(GetRequestFormValue("txtSearchKey"));
            string RadValue = GetRequestFormValue("hidChoose");       
            if (!string.IsNullOrEmpty(Textbox1Val))
            {
              
                list.Add(new SQLQuery(" CatalogIdPath LIKE '%{0}%'", Textbox1Val));
            }
            // Only the exact value "TrainNo" searches the number column; any other value,
            // including a missing one, searches TrainName instead.
            if (RadValue == "TrainNo")
            {              
                if (!string.IsNullOrEmpty(KeyVal))
                {                   
                    list.Add(new SQLQuery(" TrainNo like '%{0}%'",KeyVal));
                }
            }
            else
            {               
                if (!string.IsNullOrEmpty(KeyVal))
                {
                    list.Add(new SQLQuery(" TrainName like '%{0}%'", KeyVal));
                }
            }
            // Added on every call, so the list is always limited to lesson items even with no
            // search input.
            list.Add(new SQLQuery(" ProItem='lesson'"));
            return list;
        }
        //列表页
        public ActionResult Index(int pageIndex = 1, int pageSize = 10)
        {
            List<SQLQuery> queryList = null;
            queryList = GetSQLQueryList();
            PagedList<ProTrainEntity> ProTrainList = ProTrainGradeBiz.GetProGradeViewByPaging(queryList, pageIndex, pageSize);
            if (Request.IsAjaxRequest())
                return PartialView("_IndexSearchPost", ProTrainList);
            return View(ProTrainList);
        }
        [HttpPost]
        public ActionResult Process(string trainlist = "") 
        {
            OperateResult result = new OperateResult();
            // An empty or missing payload ends here with an error result and no deserialization.
            if (string.IsNullOrEmpty(trainlist))
            {
                result.HasError = true;
                result.Message = "参数丢失";
                return Json(result);
            }
            // Each item brings trainid and lessionid; AllCount and StudyCount are filled in below
            // and the same list is sent back.
            List<ProlessonProcess> listInfo = JsonConvert.DeserializeObject<List<ProlessonProcess>>(trainlist);
            // Caches the total per trainid so the count query runs once per training. For example,
            // items (train 5, lesson 1) then (train 5, lesson 2) query NumsCount only for the
            // first, and the second reuses that total.
            Dictionary<long,int> listAllCount=new Dictionary<long,int>();
            for(int i=0;i<listInfo.Count;i++) {
                int all=0;
                if (!listAllCount.ContainsKey(listInfo[i].trainid))
                {
                    all = ProTrainGradeBiz.NumsCount(listInfo[i].trainid,listInfo[i].lessionid).Count;
                    listAllCount.Add(listInfo[i].trainid, all);
                }
                else
                {
                    all = listAllCount.Where(p => p.Key == listInfo[i].trainid).FirstOrDefault().Value;
                }
                listInfo[i].AllCount = all;                
                // Unlike the total, the studied count is queried for every item, using both
                // trainid and lessionid.
                listInfo[i].StudyCount = ProTrainGradeBiz.NumsHasStudyCount(listInfo[i].trainid,listInfo[i].lessionid);
            }
            result.MapData.Add("ListProcess", listInfo);
            return Json(result);
        }
        //未参加的学习人员
        public ActionResult NotHasStudyUser(int pageIndex = 1, int pageSize = 10,long? trainid = 0,long? lessonid = 0)
        {
            ViewBag.lessonid = lessonid;
            ViewBag.trainid = trainid;
            List<SQLQuery> queryList = null;
            // User filters are read only from a POST search; a GET starts with no filters.
            if (Request.HttpMethod == "POST")
            {
                queryList = GetSQLProQueryList();
            }else
                queryList=new List<SQLQuery>();

            // Excludes users who already have a grade row for this training and lesson, leaving
            // those who have not studied it.
            queryList.Add(new SQLQuery(" USERID NOT IN(SELECT ACCOUNTID FROM PROTRAINGRADE WHERE TRAINID={0} and LESSONID={1})"
                ,trainid.ToString(),lessonid.ToString()));

            PagedList<UserViewEntity> NewNotHasStudyUserlist = ProTrainGradeBiz.GetUserViewByPaging(queryList, pageIndex, pageSize,trainid.Value,lessonid.Value);
            if (Request.IsAjaxRequest())
                return PartialView("_NotHasStudyUser", NewNotHasStudyUserlist);
            return View(NewNotHasStudyUserlist);
        }
        //参加的学习人员
        public ActionResult HasStudyUser(int pageIndex =1, int pageSize = 10, long? trainid = 0, long? lessonid = 0)
        {
            ViewBag.lessonid = lessonid;
            ViewBag.trainid = trainid;
            List<SQLQuery> queryList = null;
            if (Request.HttpMethod == "POST")
            {
                queryList = GetSQLProQueryList();
            }else
                queryList = new List<SQLQuery>();
            // Restricts the rows to this training and lesson, the opposite of the exclusion used
            // in NotHasStudyUser.
            queryList.Add(new SQLQuery("  TRAINID={0} and LESSONID={1}",
                    trainid.ToString(), lessonid.ToString()));
            PagedList<HasStudyUserInfo> NewHasStudyUserlist = ProTrainGradeBiz.GetUserStudyViewByPaging(queryList, pageIndex, pageSize);

            #region 统计时长和次数
            // ViewBag.listUser is set only when the current page has rows; on an empty page the
            // view gets no study totals.
            if (NewHasStudyUserlist.Count > 0)
            {
                // Joins the page's user ids into one comma list, e.g. users 3 and 7 give "3,7", so
                // StudyResult covers only the users shown on this page.
                string userids = string.Join(",", NewHasStudyUserlist.Select(p => p.UserId).ToArray());
                ViewBag.listUser = ProTrainGradeBiz.StudyResult(trainid.Value, lessonid.Value, userids);
            }
            #endregion
            if (Request.IsAjaxRequest())
                return PartialView("_HasStudyUser", NewHasStudyUserlist);
            return View(NewHasStudyUserlist);
        }

        /// <summary>
        /// 获取搜索查询条件人员
        /// </summary>
        /// <returns></returns>
        private List<SQLQuery> GetSQLProQueryList()
        {
            List<SQLQuery> list = new List<SQLQuery>();

            string UserSearchKey = EscapeSqlValue(GetRequestFormValue("txtSearchKey"));
            string DeptIdPath = EscapeSqlValue(GetRequestFormValue("txtDeptIdPath"));
            string UserCode = EscapeSqlValue(GetRequestFormValue("txtUserCode"));
            string UserEmail = EscapeSqlValue(GetRequestFormValue("txtEmail"));
            // Left unescaped because it is only compared with "1" and "-1" and never put into a
            // fragment.
            string UserStatus = GetRequestFormValue("txtUserStatus");

            if (!string.IsNullOrEmpty(UserSearchKey))
            {
                // The same key fills both placeholders, so a user matches on either real name or
                // login name.
                list.Add(new SQLQuery("(RealName like '%{0}%' or LoginName like '%{1}%')", UserSearchKey, UserSearchKey));
            }
            if (!string.IsNullOrEmpty(DeptIdPath))
            {
                // The pattern has no leading wildcard, so it matches the chosen department path
                // and any path that starts with it.
                list.Add(new SQLQuery("DeptIdPath like '{0}%'", DeptIdPath));
            }
            if (!string.IsNullOrEmpty(UserCode))
            {
                list.Add(new SQLQuery("UserCode like '%{0}%'", UserCode));
            }
            if (!string.IsNullOrEmpty(UserEmail))
            {
                list.Add(new SQLQuery("Email like '%{0}%'", UserEmail));
            }
            // "1" filters to Normal users and "-1" to Delete; any other value adds no state
            // filter.
            if (UserStatus == "1")
            {
                list.Add(new SQLQuery("UserState = {0}",  ((short)HgUserState.Normal).ToString()));
            }
            else if (UserStatus == "-1")
            {
                list.Add(new SQLQuery("UserState = {0}", ((short)HgUserState.Delete).ToString()));
            }
            return list;
        }

        /// <summary>
        /// Doubles each single quote so a value cannot close the quoted literal; null and empty
        /// values are returned unchanged.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return string.IsNullOrEmpty(value) ? value : value.Replace("'", "''");
        }
    }
}
