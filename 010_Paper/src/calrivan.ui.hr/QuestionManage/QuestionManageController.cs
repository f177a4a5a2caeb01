/*
 * Serves the admin pages and JSON endpoints for a question bank: searching and paging questions,
 * editing single and composite questions and their marks, showing which papers and training
 * activities use given questions, importing questions from Excel or Word, exporting them to Excel,
 * and managing question types. Each list action calls a private helper that reads posted form
 * fields into SQLQuery filter fragments, passes that list to a business-layer paging method, and
 * returns the full view or, for AJAX or POST requests, a partial view. Import takes two requests:
 * the upload action saves the file under a per-user folder and checks its format, then an import
 * action rebuilds the same path from the returned file name and writes the data. A system setting
 * decides whether stored question text is decrypted before it is shown for editing or exported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using calrivan.model.framework;
using calrivan.model.hr;
using calrivan.tools;
using calrivan.entity.hr;
using calrivan.entity.hr.ViewEntity;
using calrivan.entity.framework;
using calrivan.control;
using System.IO;
using System.Data;
using welsania.app.res;
using Newtonsoft.Json;

namespace calrivan.ui.hr.QuestionManage
{
    /// <summary>
    /// Controller whose actions mostly delegate to static business classes, passing the current
    /// UserState for saves, deletes and imports.
    /// </summary>
    public class QuestionManageController : BaseController
    {

        /// <summary>
        /// Per-instance HTTP context, assigned only inside ExportExcel.
        /// </summary>
        HttpContext context;
        
        /// <summary>
        /// 获取试题列表  的查询SQL
        /// </summary>
        /// <returns></returns>
        private List<SQLQuery> GetSQLQuestionQueryList()
        {
            // Each condition is added only when its form field is non-empty, so an empty form
            // gives an empty list and the paging call returns an unfiltered page.
            List<SQLQuery> SQLQueryList = new List<SQLQuery>();

            string SearchKeyValue = this.GetRequestFormValue("txtSearchKey");
            string SearchDateBegin = this.GetRequestFormValue("txtDateBegin").Trim();
            string SearchDateEnd = this.GetRequestFormValue("txtDateEnd").Trim();
            // Adding 23:59:59 makes the end bound cover the whole end day, not just its midnight.
            if (!String.IsNullOrEmpty(SearchDateEnd))
                SearchDateEnd = SearchDateEnd + " 23:59:59";
            // hidChoose names the column the keyword is matched against; the value CreateTime
            // switches to the date range filter instead.
            string SearchType = this.GetRequestFormValue("hidChoose");
            //没有内容时不需要
            if (SearchType != "CreateTime")
            {
                // The keyword filter is added only if the chosen column name holds nothing but
                // letters, digits, underscores and dots; any other column name drops the keyword
                // silently.
                if (!String.IsNullOrEmpty(SearchKeyValue) && SearchType.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '.'))
                {
                    // Argument {1} is the column name and {0} the keyword, so column QuestionCode
                    // with keyword abc gives " QuestionCode like '%abc%'".
                    SQLQueryList.Add(new SQLQuery(" {1} like '%{0}%'", SearchKeyValue, SearchType));
                }
            }
            else
            {
                // Three cases: both bounds give a closed range, only a start gives a lower bound,
                // only an end gives an upper bound; with neither, no date filter is added.
                if (!string.IsNullOrEmpty(SearchDateBegin) && !string.IsNullOrEmpty(SearchDateEnd))
                {
                    SQLQueryList.Add(new SQLQuery(" (ResQuestion.CreateTime>='{0}' AND ResQuestion.CreateTime<='{1}')", SearchDateBegin, SearchDateEnd));
                }
                else if (!string.IsNullOrEmpty(SearchDateBegin) && string.IsNullOrEmpty(SearchDateEnd))
                {
                    SQLQueryList.Add(new SQLQuery(" ResQuestion.CreateTime>='{0}'", SearchDateBegin));
                }
                else if (string.IsNullOrEmpty(SearchDateBegin) && !string.IsNullOrEmpty(SearchDateEnd))
                {
                    SQLQueryList.Add(new SQLQuery(" ResQuestion.CreateTime<='{0}'", SearchDateEnd));
                }
            }

            string QuestionStatusCode = this.GetRequestFormValue("QuestionStatusCode");  //按照入库状态查询
            if (!string.IsNullOrEmpty(QuestionStatusCode))
            {
                SQLQueryList.Add(new SQLQuery(" QuestionStatusCode ='{0}'", QuestionStatusCode));
            }

            // The catalog value is matched as a substring of CatalogIdPath, so a catalog also
            // matches questions stored in catalogs beneath it whose path contains it.
            string SearchCatalogId = this.GetRequestFormValue("txtCatalogIdPath"); //二级菜单分类目录查询
            if (!string.IsNullOrEmpty(SearchCatalogId))
            {
                SQLQueryList.Add(new SQLQuery(" CatalogIdPath LIKE '%{0}%'", SearchCatalogId));
            }

            //试题类型查询   
            string QuestionBaseType = this.GetRequestFormValue("QuestionBaseType");  //左侧树试题类型查询
            if (!string.IsNullOrEmpty(QuestionBaseType))
            {
                // The tree node value carries the type id before an underscore: 12_Single becomes
                // 12. Single quotes in it are doubled before it goes into the fragment.
                SQLQueryList.Add(new SQLQuery(" ResQuestion.QuestionTypeId ='{0}'", QuestionBaseType.Split('_')[0].Replace("'", "''")));
            }

            return SQLQueryList;
        }

        /// <summary>
        /// 试题列表
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public ActionResult Index(int pageIndex = 1, int pageSize = 10)
        {
            // Used for the first page load and for the AJAX search form, which gets only the
            // _IndexSearchPost partial to replace the list.
            List<SQLQuery> SQLQueryList = null;
            SQLQueryList = GetSQLQuestionQueryList();
            PagedList<ResQuestionEntity> ResQuestionList = ResQuestionBiz.GetResQuestionViewByPaging(SQLQueryList, pageIndex, pageSize);
            if (this.Request.IsAjaxRequest())

                return this.PartialView("_IndexSearchPost", ResQuestionList);
            else
                return View(ResQuestionList);
        }

        /// <summary>
        /// 试题关联界面
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public ActionResult ViewAssociation(string id,int pageIndex = 1, int pageSize = 10)
        {
            // Lists papers that contain the given questions, filtered further by the paper search
            // form.
            List<SQLQuery> SQLQueryList = null;
            SQLQueryList = GetViewSQLQueryList();
            if (!String.IsNullOrEmpty(id))
            {
                // The comma-separated id list has stray outer commas removed and single quotes
                // doubled. For ",5,7," the ids are 5 and 7, and the fragment becomes "QuestionId
                // in ('{0}','{1}')" with those two values as arguments.
                var ids = id.Trim(',').Split(',').Select(v => v.Replace("'", "''")).ToArray();
                SQLQueryList.Add(new SQLQuery("QuestionId in (" + string.Join(",", ids.Select((v, i) => "'{" + i + "}'")) + ")", ids));
            }
            PagedList<ResPaperEntity> ResPaperList = ResPaperBiz.GetPaperAssociationByPaging(SQLQueryList, pageIndex, pageSize);

            // Unlike Index, this picks the partial view by the POST method and not by the AJAX
            // header.
            if (this.Request.HttpMethod == "POST")
            {
                return this.PartialView("_ViewSearchPost", ResPaperList);
            }
            else
                return View(ResPaperList);
        }

        /// <summary>
        /// Builds the paper search filters for ViewAssociation.
        /// </summary>
        private List<SQLQuery> GetViewSQLQueryList()
        {
            List<SQLQuery> SQLQueryList = new List<SQLQuery>();

            string SearchKeyValue = this.GetRequestFormValue("txtSearchKey");
            string SearchType = this.GetRequestFormValue("hidPaperChoose");
            string SearchCatalogIdPath = this.GetRequestFormValue("txtCatalogIdPath");
            //没有内容时不需要
            if (SearchType != "PaperNo")
            {
                if (!String.IsNullOrEmpty(SearchKeyValue))
                {
                    SQLQueryList.Add(new SQLQuery(" PaperName like '%{0}%'", SearchKeyValue));
                }
            }
            else
            {
                if (!String.IsNullOrEmpty(SearchKeyValue))
                {
                    SQLQueryList.Add(new SQLQuery(" PaperNo like '%{0}%'", SearchKeyValue));
                }
            }
            if (!string.IsNullOrEmpty(SearchCatalogIdPath))
            {
                SQLQueryList.Add(new SQLQuery(" CatalogIdPath LIKE '%{0}%'", SearchCatalogIdPath));
            }

            string SearchStatus = this.GetRequestFormValue("hidStatusCode");
            if (!string.IsNullOrEmpty(SearchStatus))
            {
                // Exact match on the paper status code taken from hidStatusCode.
                SQLQueryList.Add(new SQLQuery(" StatusCode ='{0}'", SearchStatus));
            }
            return SQLQueryList;
        }

        /// <summary>
        /// 获取SQL
        /// </summary>
        /// <returns></returns>
        private List<SQLQuery> GetActiveSQLQueryList()
        {
            List<SQLQuery> SQLQueryList = new List<SQLQuery>();

            string SearchCatalogIdPath = this.GetRequestFormValue("txtCatalogIdPath");
            if (!string.IsNullOrEmpty(SearchCatalogIdPath))
            {
                SQLQueryList.Add(new SQLQuery(" CatalogIdPath LIKE '%{0}%'", SearchCatalogIdPath));
            }

            string SearchKeyValue = this.GetRequestFormValue("txtSearchKey");
            string SearchType = this.GetRequestFormValue("hidActiveChoose");
            //没有内容时不需要
            if (SearchType != "TrainNo")
            {
                if (!String.IsNullOrEmpty(SearchKeyValue))
                {
                    SQLQueryList.Add(new SQLQuery(" TrainName like '%{0}%'", SearchKeyValue));
                }
            }
            else
            {
                if (!String.IsNullOrEmpty(SearchKeyValue))
                {
                    SQLQueryList.Add(new SQLQuery(" TrainNo like '%{0}%'", SearchKeyValue));
                }
            }
            return SQLQueryList;
        }
        /// <summary>
        /// 活动关联
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public ActionResult ConnectionActive(string id, int pageIndex = 1, int pageSize = 10)
        {
            List<SQLQuery> SQLQueryList = null;
            SQLQueryList = GetActiveSQLQueryList();
            if (!String.IsNullOrEmpty(id))
            {
                // Same id parsing as ViewAssociation, but the ids are matched against
                // ProTrainTest.PaperId, so this lists activities that use the given papers.
                var ids = id.Trim(',').Split(',').Select(v => v.Replace("'", "''")).ToArray();
                SQLQueryList.Add(new SQLQuery("ProTrainTest.PaperId in (" + string.Join(",", ids.Select((v, i) => "'{" + i + "}'")) + ")", ids));
            }
            // The training type list is loaded on every request, including POST refreshes that
            // only render the partial.
            ViewBag.listTrainType = ProTrainBiz.QueryProTrainTypeList();
            PagedList<ProTrainManageEntity> ResProTrainTestList = ProTrainBiz.GetConnectionTrainViewByPaging(SQLQueryList, pageIndex, pageSize);
            if (this.Request.HttpMethod == "POST")
            {
                return this.PartialView("_ActiveSearchPost", ResProTrainTestList);

            }
            else
                return View(ResProTrainTestList);


        }
        /// <summary>
        /// 试题删除方法
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Del(int id)
        {
            // Deletion and its checks are left to the business layer; its OperateResult is
            // returned as JSON.
            return Json(ResQuestionBiz.DelResQuestionById(id, this.UserState));
        }

        public ActionResult BatchDelete(int id)
        {
            OperateResult OR = new OperateResult();
            // questionList is a JSON array deserialized into ResQuestion objects; the business
            // layer deletes them as one batch. With no list posted, an empty OperateResult is
            // returned.
            string questionlist = this.GetRequestFormValue("questionList");
            if (!string.IsNullOrEmpty(questionlist))
            {
                List<ResQuestion> ListResQuestion = JsonConvert.DeserializeObject<List<ResQuestion>>(questionlist);
                OR = ResQuestionBiz.DeleteQuestionObj(ListResQuestion, UserState);
                return Json(OR);
            }
            return Json(OR);
        }

        /// <summary>
        /// 试题编辑方法
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Edit(ResQuestion resQuestion)
        {
            // Saving first gives a new question its QuestionId, which the mark calls below need.
            OperateResult OR = ResQuestionBiz.OpeateResQuestion(resQuestion, UserState); //先保存，新试题才有Id用于标记
            string MarkId = this.GetRequestFormValue("hidMark");
            // hidMark is the comma-terminated mark id list written by MarkRefresh, for example
            // "3,8,"; the trailing comma is removed before the marks are applied.
            if (!string.IsNullOrWhiteSpace(MarkId.Trim()))
            {
                MarkId = MarkId.TrimEnd(',');
                // MarkQuestion is called as a plain method here; its JsonResult is discarded and
                // only its side effect counts.
                this.MarkQuestion(resQuestion.QuestionId.ToString(), MarkId);
            }
            // Runs on every save, even when no marks were posted, passing the question id and the
            // mark list so the business layer can remove relations outside it.
            MarkRelationBiz.DeleteMarkRelation(resQuestion.QuestionId.ToString(), MarkId);

            return Json(OR);
        }

        /// <summary>
        /// 套卷编辑
        /// </summary>
        /// <param name="resQuestion"></param>
        /// <returns></returns>
        [HttpPost]
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public ActionResult EditCompose(ResQuestion resQuestion)
        {
            // Saves the parent of a composite question; the right check uses the Edit action's
            // permission.
            return Json(ResQuestionBiz.OpeateResQuestion(resQuestion, UserState));
        }
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public ActionResult ComposeEdit(long? id = 0)
        {
            // id defaults to 0, which finds nothing, so a new blank question is shown.
            ResQuestion resquestion = ResQuestionBiz.GetResQuestionById(id.Value);
            if (resquestion == null)
            {
                resquestion = new ResQuestion();
            }
            else
            {
                //判断是否进行了描述加密
                string SetQuestionPassword = SysSettingBiz.GetSysSettingValueByGroupAndKey("SetQuestionPassword", "QuestionPassword");
                // Only the exact string true turns decryption on; any other value leaves
                // QuestionText as stored.
                if (SetQuestionPassword == "true")
                {
                    //描述解密
                    resquestion.QuestionText = calrivan.tools.EncryptionUtil.Decrypto(resquestion.QuestionText);
                }

            }
            // A new question gets the next code from the column sequence. A non-zero id that
            // matches no row also gets a blank entity, but without a generated code.
            if (id.Value == 0)
                resquestion.QuestionCode = ColumnBiz.GetNextColumnCodeValue("ResQuestion", "QuestionCode");
            return View(resquestion);
        }

        //获取父级试题的子题信息
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public ActionResult ComposeList(long? id = 0)
        {
            // Renders the child questions of the given parent, used inside the composite question
            // editor.
            return PartialView("_ComposeSearchPos", ResQuestionBiz.GetQuestionByParentId(id.Value));
        }

        /// <summary>
        /// 通过传入的ID来判断是新建还是编辑
        /// </summary>
        /// <returns></returns>
        /// 
        [HttpGet]
        public ActionResult Edit(long? id = 0)
        {
            // Loads the question for the edit form, or a blank one when the id is 0 or unknown.
            ResQuestion resquestion = ResQuestionBiz.GetResQuestionById(id.Value);
            if (resquestion == null)
            {
                resquestion = new ResQuestion();
            }
            else
            {
                //判断是否进行了描述加密
                string SetQuestionPassword = SysSettingBiz.GetSysSettingValueByGroupAndKey("SetQuestionPassword", "QuestionPassword");
                if (SetQuestionPassword == "true")
                {
                    //描述解密
                    resquestion.QuestionText = calrivan.tools.EncryptionUtil.Decrypto(resquestion.QuestionText);
                }
                // For a composite question the child questions go to ViewBag so the form can list
                // them.
                if (resquestion.QuestionBaseTypeCode == "Compose")
                {
                    ViewBag.SonQuestionInfo = ResQuestionBiz.GetQuestionByParentId(resquestion.QuestionId);
                }
            }
            ViewBag.MarkList = MarkSettingBiz.GetMark("Question", true); //题库标记列表
            // Convert.ToInt32 throws an OverflowException when the question id is outside the int
            // range; for a new question the id is 0, so no marks are selected.
            ViewBag.SelectMarkList = MarkSettingBiz.GetMarkByProductId(Convert.ToInt32(resquestion.QuestionId));  //试题已选择的标记

            if (id.Value == 0)
                resquestion.QuestionCode = ColumnBiz.GetNextColumnCodeValue("ResQuestion", "QuestionCode");
            return View(resquestion);
        }
        /// <summary>
        /// 判断试题code是否存在
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [UserRight(ReplaceAction = "Edit")]
        public ActionResult ValitaeQuestionCode(string code = "", long? qid = 0)
        {

            // Passes the code and the current question id so the business layer can check whether
            // the code is already in use; the JSON result drives client-side validation.
            return Json(ResQuestionBiz.ExitQuestionCodeByCode(code, qid.Value));
        }

        /// <summary>
        /// 试题类型列表数据的查询条件
        /// </summary>
        /// <returns></returns>
        private List<SQLQuery> GetSQLChooseQuestionQueryList()
        {
            // Filters for picking questions to add to a paper: keyword on code or text, catalog
            // path substring, and always only questions whose status code is 1.
            List<SQLQuery> SQLQueryList = new List<SQLQuery>();

            string SearchKeyValue = this.GetRequestFormValue("txtSearchKey");
            string SearchCatalogIdPath = this.GetRequestFormValue("txtQuestionCatalogIdPath");

            if (!string.IsNullOrEmpty(SearchKeyValue))
            {
                SQLQueryList.Add(new SQLQuery(" (QuestionCode like '%{0}%' or QuestionText like '%{0}%')", SearchKeyValue));
            }
            if (!string.IsNullOrEmpty(SearchCatalogIdPath))
            {
                SQLQueryList.Add(new SQLQuery(" CatalogIdPath LIKE '%{0}%'", SearchCatalogIdPath));
            }

            SQLQueryList.Add(new SQLQuery(" QuestionStatusCode =1 "));
            return SQLQueryList;
        }
        /// <summary>
        /// 实操关联随机选择试题的选择
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        [UserRight(ReplaceAction = "Edit")]
        public ActionResult ChooseExamQuestion(long? pid = 0, string TypeCode = "", string ExamNodeId = "", string TypeScore = "", int pageIndex = 1, int pageSize = 10)
        {
            List<SQLQuery> SQLQueryList = null;
            SQLQueryList = GetSQLChooseQuestionQueryList();
            // Excludes questions already linked to paper pid, so the same question cannot be added
            // twice.
            SQLQueryList.Add(new SQLQuery(" QuestionId not in(select QuestionId from ResPaperNodeQuestion where  PaperId={0})", pid.ToString()));  //不能重复添加
            ViewBag.TypeCode = TypeCode;
            ViewBag.pid = pid;
            ViewBag.TypeScore = TypeScore;
            ViewBag.ExamNodeId = ExamNodeId;

            // -1 means all types. Any other value, including the empty default, adds an exact type
            // filter, so an empty TypeCode only matches a type id of ''.
            if (TypeCode != "-1")  //查询全部还是单独试题类型  -1是全部
            {
                SQLQueryList.Add(new SQLQuery(" ResQuestion.QuestionTypeId='{0}'", TypeCode.Replace("'", "''")));
            }
            // Keeps questions with no expiry or one later than now; the current time is formatted
            // with the server culture's default date format.
            SQLQueryList.Add(new SQLQuery(" (ResQuestion.OutdatedDate>'{0}' or  ResQuestion.OutdatedDate is NULL) ", DateTime.Now.ToString()));
            PagedList<ResQuestionEntity> ResQuestionList = ResQuestionBiz.GetResQuestionViewByPaging(SQLQueryList, pageIndex, pageSize);
            if (Request.IsAjaxRequest())
                return this.PartialView("_ChooseExamQuestion", ResQuestionList);
            else
                return View(ResQuestionList);
        }

        #region excel
        /// <summary>
        /// Excel批量上传弹窗
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public ActionResult UploasQuestion()
        {
            return View();
        }

        /// <summary>
        /// 试题批量上传 保存及返回执行情况
        /// </summary>
        /// <param name="fileData"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult UploasQuestion(HttpPostedFileBase fileData)
        {
            StringBuilder StrMessage = new StringBuilder();
            // Uploads go to a question subfolder under a folder named after the user id, the same
            // path ImportProductData rebuilds later.
            string strUploadPath = WebSite.EnterpricePhysicalPath + "/" + this.UserState.User.UserId + "/question/";//获取服务器存放上传文档的本地物理路径
            OperateResult OR = new OperateResult();
            try
            {
                // A missing file or a zero-length upload is rejected before anything is written.
                if (fileData == null || fileData.ContentLength < 1)
                {
                    OR.HasError = true;
                    OR.Message = "未发现上传的文件";
                    return Json(OR);
                }
                if (!FileOperate.IsExistDirectory(strUploadPath))
                {
                    FileOperate.CreateDirectory(strUploadPath);
                }
                // Only the file name part of the client's name is kept, so any path in it is
                // dropped and the file lands in the user's folder.
                string fileExtension = Path.GetFileName(fileData.FileName);//获取文件名名称
                string filetype = Path.GetExtension(fileExtension);
                string types = ".xls,.xlsx,.doc,.docx";
                // The extension is looked up as a substring of the comma-joined list; .xls, .xlsx,
                // .doc and .docx pass.
                if (!types.Contains(filetype))
                {
                    OR.HasError = true;
                    OR.Message = "导入文件类型不对，只能导入xls和xlsx格式的文件";
                    return Json(OR);
                }
                string contenttype = fileData.ContentType;
                int length = fileData.ContentLength;
                //文件路径
                fileData.SaveAs(System.IO.Path.Combine(strUploadPath, fileExtension));

                DataTable dt = new DataTable();
                bool ispass = false;
                List<ResQuestionEntity> errorlist = null;

                switch (filetype)
                {
                    case ".doc":
                    case ".docx":
                        string path = System.IO.Path.Combine(strUploadPath, fileExtension);
                        // Word files are checked and parsed into a string returned under
                        // ImportData; the client sends it back to ImportProductWordData. No
                        // messages go into StrMessage on this branch, so the success text follows.
                        OR.MapData.Add("ImportData", ResQuestionBiz.CheckWordQuestion(path, UserState.User.UserId).ToString());
                        OR.MapData.Add("ImportDataType", "doc");
                        break;
                    case ".xls":
                    case ".xlsx":
                        // Excel files are checked row by row; the returned text holds the format
                        // errors, and the parsed table is sent back as dtlist for preview.
                        StrMessage = ResQuestionBiz.CheckResQuestionEntityError(out dt, out errorlist, System.IO.Path.Combine(strUploadPath, fileExtension));
                        if (dt != null)
                        {
                            OR.PutValue("dtlist", ExcelBiz.ReturnListData(dt));
                        }
                        else
                        {
                            OR.PutValue("dtlist", "");
                        }
                        OR.MapData.Add("ImportDataType", "xls");
                        break;
                }

                // An empty message means the check found nothing, and a success text is returned
                // instead.
                if (StrMessage.ToString() == "")
                {
                    StrMessage.Append("加载文档成功！格式检查没有发现问题！");
                }

                OR.Message = StrMessage.ToString();
                // The saved file name goes back to the client, which passes it to
                // ImportProductData as fileName.
                OR.ResultObject = fileExtension;
            }
            catch (Exception ex)
            {
                // Any exception, including a failed save, is turned into an error result instead
                // of an error page.
                OR = ex.ToOperateResult();
            }
            return Json(OR);
        }

        /// <summary>
        /// 导入试题数据
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public ActionResult ImportProductData(string fileName,long? catalogid=0)
        {
            // Second step of the Excel import: it reads the file saved by UploasQuestion and runs
            // the same format check again before writing.
            StringBuilder strErrMessage = new StringBuilder();
            OperateResult OR = new OperateResult();
            // With no file name the default OperateResult is returned unchanged.
            if (fileName != null)
            {
                string strUploadPath = WebSite.EnterpricePhysicalPath + "/" + this.UserState.User.UserId + "/question/"; //文档上传的物理路径
                // Only the name part of fileName is used, so a value such as a/b.xls looks up
                // b.xls in the user's own folder.
                string filepath = System.IO.Path.Combine(strUploadPath, Path.GetFileName(fileName)); //获取文档上传名称
                bool flag = FileOperate.IsExistFile(filepath);
                //拼接完整路径,判断文件是否存在
                if (flag)
                {
                    string filetype = Path.GetExtension(filepath);
                    // The field mapping for the import comes from the ResQuestion/Import view
                    // source definition.
                    List<HgViewSource> Fieldslist = ExcelBiz.GetHgViewSourceList("ResQuestion/Import", "ResQuestion");
                    DataTable dt = new DataTable();
                    bool ispass = false;
                    List<ResQuestionEntity> errorlist = null;
                    //格式验证
                    strErrMessage = ResQuestionBiz.CheckResQuestionEntityError(out dt, out errorlist, filepath);
                    //格式验证不通过
                    if (strErrMessage.Length > 0)
                    {
                        OR.HasError = true;
                        OR.Message = strErrMessage.ToString();
                    }
                    else
                    {
                        // A catalog id of 0 means none was chosen, so the questions go into the
                        // root catalog of the examquestion tree.
                        if (catalogid == 0 ) //传进来的根节点为空
                        {
                            HgCatalog catalog = CatalogBiz.GetRootCatalog("examquestion"); //获取试题的根节点ID传过去
                            catalogid = catalog.CatalogId;
                        }
                        // Runs only when the check returned no message; the parsed table dt from
                        // that check is what gets imported.
                        OR = ResQuestionBiz.ImportQuestionDataTable(dt, UserState, Fieldslist, (int)catalogid);

                    }
                }
                else
                {
                    OR.HasError = true;
                    OR.Message = "请确认上传文件是否存在";
                }
            }

            return Json(OR);
        }

        /// <summary>
        /// 导入word试题数据
        /// </summary>
        /// <param name="ImportData"></param>
        /// <returns></returns>
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        [ValidateInput(false)]
        public ActionResult ImportProductWordData(string ImportData,int? CatalogId=0)
        {
            OperateResult OR = new OperateResult();

           
            if (string.IsNullOrEmpty(ImportData))
            {
                return Json(new OperateResult() { HasError = true, Message = "请确认导入题库数据是否存在！" });
            }
           
            else
            {
                // Parsing the string, checking its format and saving the questions into CatalogId
                // are all done by the business layer; its result is returned as is.
                OR = QuestionImportBiz.CheckInfoAndGetData(ImportData, this.UserState, (int)CatalogId);
                //判断接受的字符串中格式是否有误
               
                return Json(OR);
            }
        }
        /// <summary>
        /// 导出列表显示 视图
        /// </summary>
        /// <returns></returns>
        public ActionResult Export()
        {
            OperateResult OR = new OperateResult();
            try
            {
                using (EntityFrameworkContainer db = new EntityFrameworkContainer())
                {
                    // viewName and pageKey come from the query string and pick the exportable
                    // columns, shown in OrderNo order.
                    string viewName = HttpContext.Request.QueryString["viewName"];
                    string pageKey = HttpContext.Request.QueryString["pageKey"];
                    List<HgViewSource> hgViewSourceList = db.HgViewSource.Where(m => m.PageKey == pageKey && m.ViewName == viewName).OrderBy(m => m.OrderNo).ToList();
                    return View(hgViewSourceList);
                }
            }
            catch (Exception ex)
            {
                // On failure the error is caught and the view is rendered with no model.
                OR = ex.ToOperateResult();
            }
            return View();
        }

        /// <summary>
        /// 到处试题的扩展字段
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ActionResult ExportExcel()
        {
            OperateResult OR = new OperateResult();
            try
            {
                this.context = WebSite.CurrentHttpContext;
                string viewname = this.GetRequestFormValue("viewName"); //关联表
                string pagekey = this.GetRequestFormValue("pageKey");
                string ExFiled = this.GetRequestFormValue("fieldName"); //需要查询的条件
                // The selected field names are quoted for an IN list: "A,B," becomes "'A','B',"
                // and, after the trailing comma is trimmed at the call, "'A','B'".
                string[] fieldList = ExFiled.TrimEnd(',').Split(',');
                string FieldStr = "";
                for (int i = 0; i < fieldList.Length; i++)
                {
                    FieldStr = FieldStr + "'" + fieldList[i] + "',";
                }

                //文件保存目录路径

                string tempFilePath = UserBiz.GetUserTemFolderClearAndCreate(UserState.User.UserId, "");
                // A GUID in the file name keeps each export in its own file.
                string fileName = "ExportOrderInfo" + Guid.NewGuid().ToString();
                string excelname = fileName + ".xls";
                // Backslashes become forward slashes so the path is uniform before the file is
                // created.
                string newFile = (tempFilePath + excelname).Replace('\\', '/');

                using (DataTable headdt = QuestionExportBiz.GetHeadViewExcel(pagekey, viewname, FieldStr.TrimEnd(',')))   //获取表头
                {
                    // No header rows means none of the chosen fields is defined for this view, so
                    // nothing is exported.
                    if (headdt.Rows.Count < 1)
                    {
                        //封装到OR
                        OR.HasError = true;
                        OR.Message = "未查询到要导出数据相关列字段，请核对后，再进行导出数据!";
                        return Json(OR);
                    }
                    // Reuses the list search filters, so the export matches what the list shows
                    // for the same form.
                    List<SQLQuery> SQLQueryList = GetSQLQuestionQueryList();
                    string questionIds = GetRequestFormValue("QuestionIds");
                    if (!string.IsNullOrEmpty(questionIds))
                    {
                        // Selected question ids, if any, narrow the export with an IN list of
                        // numbered placeholders, one per id.
                        var sonQuestionIds = questionIds.Trim(',').Split(',');
                        string[] s = sonQuestionIds.Select((id, i) => "'{" + i + "}'").ToArray();
                        SQLQueryList.Add(new SQLQuery("ResQuestion.QuestionId in (" + string.Join(",", s) + ")", sonQuestionIds));
                    }
                    using (DataTable dt = ResQuestionBiz.ExportExcel(SQLQueryList, ExFiled, ""))
                    {
                        //判断是否进行了描述加密
                        string SetQuestionPassword = SysSettingBiz.GetSysSettingValueByGroupAndKey("SetQuestionPassword", "QuestionPassword");
                        if (SetQuestionPassword == "true")
                        {
                            //描述解密
                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                // Each row's QuestionText is decrypted in place when the
                                // encryption setting is on, so the spreadsheet holds readable
                                // text.
                                dt.Rows[i]["QuestionText"] = calrivan.tools.EncryptionUtil.Decrypto(dt.Rows[i]["QuestionText"].ToString());
                            }
                        }
                        using (MemoryStream stream = QuestionExportBiz.ExportProductSalesExcel(headdt, 3, dt, "题目导出", false))
                        {
                            using (FileStream fs = new FileStream(newFile, FileMode.Create, FileAccess.Write)) //创建新文件
                            {
                                // The workbook built in memory is copied whole into the new file.
                                byte[] data = stream.ToArray();
                                fs.Write(data, 0, data.Length);
                                fs.Flush();
                            }

                            stream.Close();
                        }

                        //试题扩展字段集合
                        OR.ResultObject = excelname;
                    }
                }

            }
            catch (Exception ex)
            {
                OR = ex.ToOperateResult();
            }
            return Json(OR);

        }

        public ActionResult ImportWordModule()
        {
            // Sends the Word import template from FileData/Model, offered for download as
            // QuestionWord.docx.
            return File(string.Format("{0}/Model/ImportQuestionWord.docx", System.Web.HttpContext.Current.Server.MapPath("~/FileData")), "application/msword", "QuestionWord.docx");
        }

        #endregion
        /// <summary>
        /// 设置试题标记
        /// </summary>
        /// <param name="ids">试题主键  根据','分割</param>
        /// <param name="markIds">标记Id 根据','分割</param>
        [HttpPost]
        public JsonResult MarkQuestion(string ids, string markIds)
        {
            OperateResult OR = new OperateResult();
            // Mark ids and question ids are comma-separated lists; the business layer applies the
            // marks to every listed question under the Question mark type.
            OR = MarkSettingBiz.UpdateMark(ids, markIds, "Question");
            return Json(OR);
        }

        /// <summary>
        /// 删除标记设置
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public JsonResult DeleteMark(int markRelationId)
        {
            // Deletes one mark relation by its own id, not by question or mark.
            OperateResult OR = MarkRelationBiz.DeleteMarkRelation(markRelationId);
            return Json(OR);
        }

        /// <summary>
        /// 标记列表刷新
        /// </summary>
        /// <returns></returns>
        public JsonResult MarkRefresh(int id)
        {
            StringBuilder jsonMarkStr = new StringBuilder();
            try
            {
                // All marks of the Question type, and the ones this question already has.
                List<HgMark> list = MarkSettingBiz.GetMark("Question", true);
                List<HgMarkRelation> markList = MarkSettingBiz.GetMarkByProductId(Convert.ToInt32(id));
                foreach (var item in list)
                {
                    // A mark the question already has gets the active class so the client shows it
                    // as selected.
                    if (markList.Find(d => d.MarkId == item.MarkId) == null)
                    {
                        jsonMarkStr.AppendLine("<span itemid=" + item.MarkId + ">" + item.MarkKey + "</span>");
                    }
                    else
                    {
                        jsonMarkStr.AppendLine("<span itemid=" + item.MarkId + " class='active'>" + item.MarkKey + "</span>");
                    }
                }

                string MarkId = string.Empty;
                foreach (var item in markList)
                {
                    // Builds a comma-terminated list, so marks 3 and 8 give "3,8,"; Edit removes
                    // the trailing comma when it reads hidMark.
                    MarkId += item.MarkId + ",";
                }

                // The hidden hidMark input carries the selected ids back with the edit form.
                jsonMarkStr.AppendLine("<input type='hidden' id='hidMark' name='hidMark' value='" + MarkId + "'>");
                jsonMarkStr.AppendLine("<div class='btn-group'>");
                jsonMarkStr.AppendLine("<a href='javascript:void(0);'><span class='glyphicon glyphicon-edit' aria-hidden='true' onclick='SetMark()' title='设置标记'>设置标记</span></a>");
                jsonMarkStr.AppendLine("<a href='javascript:void(0);'><span class='glyphicon glyphicon-refresh' aria-hidden='true' onclick='MarkRefresh()' title='刷新'>刷新</span></a>");
                jsonMarkStr.AppendLine("</div>");
            }
            catch (Exception)
            {
                // On any failure the markup built so far is returned with a blank line added, and
                // no error is reported.
                jsonMarkStr.AppendLine("");
            }
            // The HTML fragment is sent as a JSON string for the client to insert.
            return Json(jsonMarkStr.ToString());
        }

        /// <summary>
        /// 批量新增对试题的编辑
        /// </summary>
        /// <returns></returns>
        public ActionResult BatchEditQuestion(string idList)
        {
            // The selected ids pass through ViewBag to the form, which posts them back as idList.
            ViewBag.idList = idList;
            ViewBag.MarkList = MarkSettingBiz.GetMark("Question", true);
            ResQuestion resquestion = new ResQuestion();
            return View(resquestion);
        }

        /// <summary>
        /// 批量编辑保存
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public JsonResult BatchEditQuestion()
        {
            OperateResult OR = new OperateResult();
            try
            {
                // Fields are read from the raw form, and each empty field is passed on as given to
                // the business layer.
                string idList = HttpContext.Request.Form["idList"];                                                                                    //批量编辑的ID串
                string QuestionStatusCode = HttpContext.Request.Form["QuestionStatusCode"];                     //批量编辑的状态值
                string MarkId = HttpContext.Request.Form["hidMark"];                                                                                //批量编辑的标记
                string OutDateTime = HttpContext.Request.Form["OutdatedDate"];                                                                  //批量编辑的过期时间
                string HardGrade_Select = HttpContext.Request.Form["HardGrade_Select"];                                                   //批量编辑的难度
                string CatalogId = HttpContext.Request.Form["CatalogId"];//批量编辑的目录Id
                // Without ids there is nothing to edit, so it stops before any change.
                if (string.IsNullOrEmpty(idList))
                {
                    OR.HasError = true;
                    OR.Message = "数据丢失，请重新操作！";
                    return Json(OR);
                }
                // Marks are applied only when some are posted, so a batch edit with no marks
                // leaves existing marks as they are.
                if (!string.IsNullOrEmpty(MarkId))
                {
                    this.MarkQuestion(idList, MarkId);
                }
                // Status, expiry, difficulty and catalog are applied to all listed ids in one
                // business call.
                OR = ResQuestionBiz.BatchEditQuestion(idList, QuestionStatusCode, OutDateTime, HardGrade_Select, CatalogId);
            }
            catch (Exception ex)
            {
                // Only the exception message is returned, not the full OperateResult from
                // ex.ToOperateResult as elsewhere.
                OR.HasError = true;
                OR.Message = ex.Message;
            }
            return Json(OR, JsonRequestBehavior.AllowGet);
        }
        #region 试题类型

        /// <summary>
        /// 试题类型列表数据的查询条件
        /// </summary>
        /// <returns></returns>
        private List<SQLQuery> GetSQLQueryList()
        {
            // Question type search: a keyword matches anywhere in TypeName.
            List<SQLQuery> SQLQueryList = new List<SQLQuery>();

            string SearchKeyValue = this.GetRequestFormValue("txtSearchKey");
            if (!String.IsNullOrEmpty(SearchKeyValue))
            {
                SQLQueryList.Add(new SQLQuery("TypeName like '%{0}%'", SearchKeyValue));
            }
            return SQLQueryList;
        }

        /// <summary>
        /// 试题类型列表
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public ActionResult QuestionType(int pageIndex = 1, int pageSize = 10)
        {
            List<SQLQuery> SQLQueryList = null;
            SQLQueryList = GetSQLQueryList();
            PagedList<ResQuestionType> ResQuestionTypeList = ResQuestionTypeBiz.GetResQuestionTypeViewByPaging(SQLQueryList, pageIndex, pageSize);
            // AJAX requests get only the _QuestionTypeList partial to refresh the grid.
            if (this.Request.IsAjaxRequest())
                return this.PartialView("_QuestionTypeList", ResQuestionTypeList);
            else
                return View(ResQuestionTypeList);
        }

        /// <summary>
        /// 试题类型删除方法
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ActionResult QuestionTypeDel(int id)
        {
            // Deletes a question type by id; checks such as whether it is in use are left to the
            // business layer.
            return Json(ResQuestionTypeBiz.DelResQuestionTypeById(id, this.UserState));
        }

        /// <summary>
        /// 试题类型编辑方法
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult QuestionTypeEdit(ResQuestionType resQuestionType)
        {
            return Json(ResQuestionTypeBiz.OpeateResQuestionType(resQuestionType, this.UserState));
        }

        /// <summary>
        /// 通过传入的ID来判断是新建还是编辑
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult QuestionTypeEdit(int? id = 0)
        {
            // id 0 or an unknown id gives a blank type, which the form treats as new.
            ResQuestionType resquestionType = ResQuestionTypeBiz.GetResQuestionTypeById(id.Value);
            if (resquestionType == null)
            {
                resquestionType = new ResQuestionType();
            }
            return View(resquestionType);
        }

        #endregion

    }
}
