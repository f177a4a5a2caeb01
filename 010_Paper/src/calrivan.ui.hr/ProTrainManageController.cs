/*
 * Manages training programs in an ASP.NET MVC controller. It covers paged search, create and edit
 * with a photo and mark tags, a program's lessons and tests, which users are assigned to a
 * program, and the HTML for the mark bar. Search actions turn posted form values into SQLQuery
 * condition lists and hand them to business-layer paging methods. For ajax requests they return a
 * partial view, so only the result table is redrawn. Users can be assigned by picking them, by
 * pasting names, or by a two-step Excel import. UploadExcel saves the file and returns its name,
 * then ImportData reads that file by name. The pasted-name and Excel paths both send a DataTable
 * to the procTrainAccount stored procedure as one table-valued parameter.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.Compilation;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using System.Web.Mvc;
using System.Collections.Generic;
using System.Linq;
using calrivan.tools;
using calrivan.model.framework;
using calrivan.control;
using calrivan.entity.framework;
using calrivan.model.hr;
using calrivan.entity.hr;
using System.Data.SqlClient;
using calrivan.entity.hr.ViewEntity;
using calrivan.model.manage;
using Newtonsoft.Json;

namespace calrivan.ui.hr
{
    namespace PaperManage
    {
        /// <summary>
        /// Most actions return an OperateResult as JSON, and errors are reported through its
        /// HasError and Message rather than HTTP status codes. Actions marked UserRight with
        /// ReplaceAction = "Edit" are checked against the Edit right instead of their own name.
        /// </summary>
        public class ProTrainManageController : BaseController
        {
            #region[生成搜索关键字方法]

            /// <summary>
            /// Builds the filter list for Index from posted form fields. Each non-empty field adds
            /// one condition, so an empty list means the listing is unfiltered.
            /// </summary>
            private List<SQLQuery> GetSQLQueryList()
            {
                var list = new List<SQLQuery>();
                var txtCatalogIdPath = GetRequestFormValue("txtCatalogIdPath");
                if (!string.IsNullOrEmpty(txtCatalogIdPath))
                {
                    // The catalog path is matched as a substring, with % on both sides, so any
                    // catalog whose id path contains the posted value matches.
                    list.Add(new SQLQuery(" CatalogIdPath LIKE '%{0}%'", txtCatalogIdPath));
                }

                var txtSearchKey = GetRequestFormValue("txtSearchKey");
                var type = GetRequestFormValue("hidChoose");
                // The search key goes to TrainNo only when hidChoose is exactly "TrainNo". Any
                // other value, including a missing or empty one, searches TrainName instead.
                if (type != "TrainNo")
                {
                    if (!string.IsNullOrEmpty(txtSearchKey))
                    {
                        list.Add(new SQLQuery(" TrainName like '%{0}%'", txtSearchKey));
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(txtSearchKey))
                    {
                        list.Add(new SQLQuery(" TrainNo like '%{0}%'", txtSearchKey));
                    }
                }
                return list;
            }
            #endregion

            /// <summary>
            /// The same action serves the full page and the ajax paging calls, and both use the
            /// filters rebuilt from the current form post.
            /// </summary>
            public ActionResult Index(int pageIndex = 1, int pageSize = 10)
            {
                List<SQLQuery> list = null;
                list = GetSQLQueryList();
                // The train type list is loaded on every request, including ajax ones, so the view
                // can render the type selector.
                ViewBag.listTrainType = ProTrainBiz.QueryProTrainTypeList();
                var listdata = ProTrainBiz.GetProTrainViewByPaging(list, pageIndex, pageSize);
                // 如果是一个ajax分页请求
                if (Request.IsAjaxRequest())
                {
                    // An ajax request gets only the _IndexSearchPost partial, so the page around
                    // the table stays in place while paging or searching.
                    return PartialView("_IndexSearchPost", listdata);
                }
                return View(listdata);
            }

            /// <summary>
            /// When the trainList form field holds a JSON array of ProTrain objects, the whole list
            /// goes to DeleteTrainObj and id is ignored. Otherwise only the program with this id is
            /// deleted.
            /// </summary>
            [HttpPost]
            public ActionResult Del(int id)
            {
                OperateResult result = new OperateResult();
                var trainList = GetRequestFormValue("trainList");
                if (!string.IsNullOrEmpty(trainList))
                {
                    var listTrain = JsonConvert.DeserializeObject<List<ProTrain>>(trainList);
                    result = ProTrainBiz.DeleteTrainObj(listTrain, UserState);
                    return Json(result);
                }
                else
                    return Json(ProTrainBiz.DelProTrainById(id, UserState));
            }

            /// <summary>
            /// 删除多选培训课程
            /// </summary>
            /// <param name="id"></param>
            /// <returns></returns>
            public ActionResult DeleteTrainByIds(int id)
            {
                // Same two-way choice as Del, except a posted list goes to DeleteTrainList rather
                // than DeleteTrainObj, and this action has no HttpPost attribute.
                OperateResult result = new OperateResult();
                var trainList = GetRequestFormValue("trainList");
                if (!string.IsNullOrEmpty(trainList))
                {
                    var listTrain = JsonConvert.DeserializeObject<List<ProTrain>>(trainList);
                    result = ProTrainBiz.DeleteTrainList(listTrain, UserState);
                    return Json(result);
                }
                else // 单个删除
                {
                    return Json(ProTrainBiz.DelProTrainById(id, UserState));
                }
            }

            [HttpPost]
            public ActionResult Edit(ProTrain proTrain, Photoinfo PhotoEntity)
            {
                // Saves the program first, then syncs its mark tags using proTrain.TrainId. Any
                // exception in either step is turned into an error OperateResult by
                // ToOperateResult.
                OperateResult result = new OperateResult();
                try
                {
                    result = ProTrainBiz.OpeateProTrain(proTrain, PhotoEntity, UserState);
                    //提交标记
                    string markIds = GetRequestFormValue("hidMark");
                    // hidMark is the hidden field written by MarkRefresh, a comma-joined id list
                    // with a trailing comma. For example, "3,7," becomes "3,7" before MarkTrain
                    // receives it.
                    if (!string.IsNullOrWhiteSpace(markIds.Trim()))
                    {
                        markIds = markIds.TrimEnd(',');
                        MarkTrain(proTrain.TrainId.ToString(), markIds);
                    }
                    // DeleteMarkRelation runs whether or not any marks were posted. It gets the
                    // program id and the same markIds string, which may be empty when nothing is
                    // selected.
                    MarkRelationBiz.DeleteMarkRelation(proTrain.TrainId.ToString(), markIds);
                }
                catch (Exception ex)
                {
                    result = ex.ToOperateResult();
                }
                return Json(result);
            }

            [UserRight(ReplaceAction = "Edit")]
            [HttpPost]
            public ActionResult ValitaeProTrainCode(string code = "", long? id = 0)
            {
                // Forwards the code and the record id to ExitRsProCodeByCode and returns that
                // result unchanged, so the form can check a program code before saving.
                return Json(ProTrainBiz.ExitRsProCodeByCode(code, id.Value));
            }

            [HttpGet]
            public ActionResult Edit(long? id = 0, long trainTypeId = 0, string trainTypeName = "")
            {
                // An id of 0, which is also the default when none is given, opens the form for a
                // new program. Any other value loads that program for editing.
                long Id = id.Value;
                ProTrainManageEntity ProTrain = null;
                // 新增
                if (Id == 0)
                {
                    ProTrain = new ProTrainManageEntity();
                    // A new program gets its TrainNo from ColumnBiz before the form opens, and its
                    // type is preset from the query string values for id and name.
                    ProTrain.TrainNo = ColumnBiz.GetNextColumnCodeValue("ProTrain", "TrainNo");
                    ProTrain.TrainTypeId = trainTypeId;
                    ProTrain.TrainTypeName = trainTypeName;
                }
                // 修改
                else
                {
                    ProTrain = ProTrainBiz.GetProTrainById(Id);
                }
                // Deletes the current user's temporary folder each time the form opens, before the
                // photo settings for the rspro type are prepared.
                UserBiz.DeleteUserTemFolder(UserState.User.UserId, "");
                PhotoTypeEntity photoTypeEntity = PhotoTypeEntity.GetPhotoTypeEntity("rspro");
                // The stored image for this TrainId becomes the photo editor's source image, so an
                // existing program shows its current picture.
                photoTypeEntity.SourceImageUrl = ProTrainBiz.GetImage(ProTrain.TrainId, "");
                // MarkList holds every mark in the "Program" category, and SelectMarkList holds
                // those already attached to this program. TrainId is narrowed to int for that
                // lookup.
                ViewBag.MarkList = MarkSettingBiz.GetMark("Program", true);
                ViewBag.SelectMarkList = MarkSettingBiz.GetMarkByProductId(Convert.ToInt32(ProTrain.TrainId));
                ViewBag.PhotoTypeEntity = photoTypeEntity;
                return View(ProTrain);
            }

            [UserRight(ReplaceAction = "Edit")]
            [HttpGet]
            public ActionResult ProItemEdit(long? id = 0)
            {
                // With a non-zero id, the program's items are loaded and the id is passed on as
                // ViewBag.trainid. Otherwise an empty view is returned.
                if (id != 0)
                {
                    ViewBag.trainid = id;
                    return View(ProTrainBiz.QueryProItem(id.Value));
                }
                return View();
            }

            [UserRight(ReplaceAction = "Edit")]
            public ActionResult ExamProItem(string typeStr = "", long? id = 0)
            {
                // Rejects a request whose id is 0 or whose typeStr is empty with an error result.
                if ((id == 0 && id != null) || string.IsNullOrEmpty(typeStr))
                {
                    return Json(new OperateResult { HasError = true, Message = "错误信息" });
                }
                ViewBag.id = id;
                // "lesson" renders the lesson partial and "test" renders the test partial. Any
                // other typeStr falls to the survey partial, which is filled from the same
                // QueryProTrainTestView data as tests.
                switch (typeStr)
                {
                    case "lesson":
                        return PartialView("_ProLessiontItem", ProTrainBiz.QueryProTrainLessonView(id.Value));
                    case "test":
                        return PartialView("_ProTestItem", ProTrainBiz.QueryProTrainTestView(id.Value));
                    default:
                        return PartialView("_ProSurveytItem", ProTrainBiz.QueryProTrainTestView(id.Value));

                }
            }

            [UserRight(ReplaceAction = "Edit")]
            [HttpPost]
            public ActionResult ProTrainTestEdit(ProTrainTest proTrainTest)
            {
                // Saves one test entry for a program through OpeateProTrainTest and returns its
                // OperateResult.
                return Json(ProTrainBiz.OpeateProTrainTest(proTrainTest, UserState));
            }

            [HttpPost]
            [UserRight(ReplaceAction = "Edit")]
            public ActionResult ProTrainLessonEdit(ProTrainLesson proTrainLesson)
            {
                // Saves one lesson entry through OpeateProTrainLesson, the lesson counterpart of
                // ProTrainTestEdit.
                return Json(ProTrainBiz.OpeateProTrainLesson(proTrainLesson, UserState));
            }

            [UserRight(ReplaceAction = "Edit")]
            public ActionResult DelProTrainTest(int? id = 0)
            {
                // The guard rejects only the value 0, which is also what the default gives when no
                // id is posted.
                if (id == 0 && id != null)
                {
                    return Json(new OperateResult { HasError = true, Message = "参数丢失" });
                }
                return Json(ProTrainBiz.DelProTrainTestById(id.Value, UserState));
            }

            [UserRight(ReplaceAction = "Edit")]
            public ActionResult DelProTrainLesson(int? id = 0)
            {
                // Same zero-id guard as DelProTrainTest, applied before deleting a lesson by id.
                if (id == 0 && id != null)
                {
                    return Json(new OperateResult { HasError = true, Message = "参数丢失" });
                }
                return Json(ProTrainBiz.DelProTrainLessonById(id.Value, UserState));
            }

            [UserRight(ReplaceAction = "Edit")]
            public ActionResult EditProTrainLesson(long? id = 0)
            {
                // Same zero-id guard, then the lesson is returned inside MapData under the key
                // "ProTrainLesson" so the client can fill its edit form.
                if (id == 0 && id != null)
                    return Json(new OperateResult { HasError = true, Message = "参数丢失" });
                else
                {
                    var proTrainTest = new OperateResult();
                    proTrainTest.MapData.Add("ProTrainLesson", ProTrainBiz.GetProTrainLessonById(id.Value));
                    return Json(proTrainTest);
                }
            }

            [UserRight(ReplaceAction = "Edit")]
            public ActionResult EditProTrainTest(long? id = 0)
            {
                if (id == 0 && id != null)
                    return Json(new OperateResult { HasError = true, Message = "参数丢失" });
                else
                {
                    // The variable name says test, but it holds the OperateResult envelope. The
                    // loaded test is returned in MapData under the key "ProTrainTest".
                    var proTrainTest = new OperateResult();
                    proTrainTest.MapData.Add("ProTrainTest", ProTrainBiz.GetProTrainTestById(id.Value));
                    return Json(proTrainTest);
                }
            }

            #region[生成搜索关键字方法]

            /// <summary>
            /// Unlike GetSQLQueryList, only the catalog path is read here. The account view adds
            /// its own TrainId and owner-type conditions afterwards.
            /// </summary>
            private List<SQLQuery> GetSQLQueryProTrainAccountList()
            {
                var list = new List<SQLQuery>();
                var txtCatalogIdPath = GetRequestFormValue("txtCatalogIdPath");
                if (!string.IsNullOrEmpty(txtCatalogIdPath))
                {
                    list.Add(new SQLQuery(" CatalogIdPath LIKE '%{0}%'", txtCatalogIdPath));
                }
                return list;
            }
            #endregion

            [UserRight(ReplaceAction = "Edit")]
            public ActionResult ProTrainAccount(long? id = 0, int pageIndex = 1, int pageSize = 10, int ownerTypeid = 1)
            {
                // The list of assigned accounts is always narrowed to one program and one owner
                // type. With the default ownerTypeid of 1, this matches the OwnerTypeCode=1 rows
                // that SelecProTraintUser excludes.
                List<SQLQuery> list = null;
                list = GetSQLQueryProTrainAccountList();
                ViewBag.id = id;
                list.Add(new SQLQuery(" TrainId={0}", id.ToString()));
                list.Add(new SQLQuery(" OwnerTypeCode={0} ", ownerTypeid.ToString()));
                var listdata = ProTrainAccountBiz.GetProTrainAccountViewByPaging(list, pageIndex, pageSize);
                // The program's assigned groups are serialized to a JSON string so the view's
                // script can read them directly.
                ViewBag.Orgininfo = JsonConvert.SerializeObject(ProTrainAccountBiz.GetProTrainOrginById(id.Value));
                if (Request.IsAjaxRequest())
                {
                    // 返回值必须是html 字符串
                    return PartialView("_ProTrainAccount", listdata);
                }
                return View(listdata);
            }

            [UserRight(ReplaceAction = "Edit")]
            public ActionResult SelecProTraintUser(int pageIndex = 1, long? id = 0, string selectType = "", int pageSize = 10)
            {
                // The empty list made here is replaced at once by the one GetSQLQueryMoreList
                // returns.
                List<SQLQuery> list = new List<SQLQuery>();
                list = GetSQLQueryMoreList();
                // The subquery leaves out users who already have an OwnerTypeCode 1 account for
                // this program, so the picker only offers users not yet assigned.
                list.Add(new SQLQuery(" USERID  NOT IN (select OwnerId  from  ProTrainAccount where  OwnerTypeCode=1 and TrainId={0})", id.ToString()));
                ViewBag.selectType = selectType;
                var listdata = UserBiz.GetUserViewByPaging(list, pageIndex, pageSize);

                if (Request.IsAjaxRequest())
                {
                    return PartialView("_selectProTrainUser", listdata);
                }
                return View(listdata);
            }

            /// <summary>
            /// Builds the user-search filters for the picker. The same search key fills both
            /// placeholders, so it matches either the user code or the real name.
            /// </summary>
            private List<SQLQuery> GetSQLQueryMoreList()
            {
                var list = new List<SQLQuery>();
                var txtSearchKey = GetRequestFormValue("txtSearchKey");
                if (!string.IsNullOrEmpty(txtSearchKey))
                {
                    list.Add(new SQLQuery("(HgUser.UserCode LIKE '%{0}%' OR HgUser.RealName LIKE '%{1}%')", txtSearchKey, txtSearchKey));
                }
                var txtDeptIdPath = GetRequestFormValue("txtDeptIdPath");
                if (!string.IsNullOrEmpty(txtDeptIdPath))
                {
                    // The department path has % only at the end, so it matches departments whose
                    // id path starts with the posted value.
                    list.Add(new SQLQuery("HgDept.DeptIdPath LIKE '{0}%'", txtDeptIdPath));
                }
                return list;
            }

            [UserRight(ReplaceAction = "Edit")]
            [HttpPost]
            public ActionResult ProTrainAccountEdit(string jsonStr)
            {
                // An empty jsonStr is rejected. Otherwise the JSON array of ProTrainAccount
                // objects is saved as one batch through OpeateProTrainAccountList.
                if (string.IsNullOrEmpty(jsonStr))
                {
                    return Json(new OperateResult { HasError = true, Message = "参数丢失" });
                }
                else
                {
                    List<ProTrainAccount> list = JsonConvert.DeserializeObject<List<ProTrainAccount>>(jsonStr);

                    return Json(ProTrainAccountBiz.OpeateProTrainAccountList(list, UserState));
                }

            }

            [HttpPost]
            [UserRight(ReplaceAction = "Edit")]
            public ActionResult ImportUserData(int TrainId, int OwnerTypeCode, string UserData)
            {
                // UserData is a list of real names, one per line. Each name becomes an account row
                // only if it matches exactly one user, that user has no account on the program
                // yet, and the name has not already been added in this request.
                OperateResult result = new OperateResult();
                //将UserData解析后逐行读取
                string[] userDataRow = UserData.Split('\r', '\n');
                //得到当前的用户列表
                List<HgUser> userList = UserBiz.GetUserList(true);
                // Rows are filled by position, from dr[0] to dr[4], so they rely on the columns
                // being added in this order: TrainId, OwnerId, IsFromBatch, IsReexam,
                // OwnerTypeCode.
                DataTable dt = new DataTable();
                //创建列，相当于创建表的结构
                dt.Columns.Add("TrainId", typeof(Int64));
                dt.Columns.Add("OwnerId", typeof(int));
                dt.Columns.Add("IsFromBatch", typeof(string));
                dt.Columns.Add("IsReexam", typeof(string));
                dt.Columns.Add("OwnerTypeCode", typeof(int));
                foreach (var str in userDataRow)
                {
                    if (str != "")
                    {
                        // Names are compared with == against RealName, so case and any stray
                        // spaces must match exactly. The match count is kept separately so
                        // duplicate names can be told apart from a single match.
                        var user = userList.Where(w => w.RealName == str).FirstOrDefault();
                        var num = userList.Where(w => w.RealName == str).Count();
                        //如果存在该用户
                        if (user != null && num == 1)
                        {
                            //判断该用户是否已经授权了任务
                            var taskAccountCount = ProTrainAccountBiz.GetTrainAccount(TrainId, user.UserId);
                            // A count below 1 means the user has no account on this program yet,
                            // so a new row may be added.
                            if (taskAccountCount < 1)
                            {
                                var istq = true;
                                // Scans the rows added so far, so a name that appears twice in the
                                // pasted text is inserted only once.
                                for (int i = 0; i < dt.Rows.Count; i++)
                                {
                                    if (user.UserId == Convert.ToInt32(dt.Rows[i]["OwnerId"]))
                                    {
                                        istq = false;
                                    }
                                }
                                if (istq)
                                {
                                    DataRow dr = dt.NewRow();
                                    dr[0] = TrainId;
                                    dr[1] = user.UserId;
                                    // Rows from pasted names are stored with "N" for both
                                    // IsFromBatch and IsReexam.
                                    dr[2] = "N";
                                    dr[3] = "N";
                                    dr[4] = OwnerTypeCode;
                                    dt.Rows.Add(dr);
                                }
                            }
                            else
                            {
                                // Problems are appended to Message as HTML lines while the loop
                                // keeps going. HasError is never set, so valid names are still
                                // imported when others fail.
                                result.Message = result.Message + str + " 该用户已经授权了,不能重复授权.<br/>";
                            }
                        }
                        else if (num > 1)
                        {
                            result.Message = result.Message + str + " 该用户,系统中存在重名情况，程序无法判断,请手动添加.<br/>";
                        }
                        else
                        {
                            result.Message = result.Message + " 用户名为" + str + "的用户不存在系统中,请新增后导入.<br/>";
                        }
                    }
                }
                // The whole table goes to procTrainAccount as the structured parameter @c in one
                // call, even when no rows were collected. The count it returns goes back to the
                // client in MapData under "count".
                SqlHelper helper = new SqlHelper(WebSite.CurrentDatabaseName);
                SqlParameter parm = new SqlParameter("@c", SqlDbType.Structured);
                parm.Value = dt;
                int count = helper.ExecteNonQuery(CommandType.StoredProcedure, "procTrainAccount", parm);
                result.MapData.Add("count", count);
                return Json(result);
            }

            [UserRight(ReplaceAction = "Edit"), HttpPost]
            public ActionResult ProTrainAccountDel(long? id = 0)
            {
                // Deletes one account row by its own id, after the same zero-id guard used
                // elsewhere.
                if (id == 0 && id != null)
                {
                    return Json(new OperateResult { HasError = true, Message = "参数丢失" });
                }
                return Json(ProTrainAccountBiz.DelProTrainAccountById(id.Value, UserState));
            }


            [UserRight(ReplaceAction = "Edit"), HttpPost]
            public ActionResult ProTrainOrginDel(long? OwnerId = 0, long? TrainId = 0)
            {
                // Both ids must be non-zero. Note that the business method takes TrainId first and
                // OwnerId second, the reverse of this action's parameter order.
                if ((OwnerId == 0 && OwnerId != null) || (TrainId == 0 && TrainId != null))
                {
                    return Json(new OperateResult { HasError = true, Message = "参数丢失" });
                }
                return Json(ProTrainAccountBiz.DelProTrainAccountByOwerIdAndTrainId(TrainId.Value, OwnerId.Value, UserState));
            }

            #region 导入人群
            [UserRight(ReplaceAction = "Edit", CheckRight = true)]
            public ActionResult ImportData(string fileName, int TrainId)
            {
                // This is the second step of the Excel import. fileName is the ResultObject that
                // UploadExcel returned. A null fileName produces a result with no error and no
                // count.
                StringBuilder strError = new StringBuilder();
                OperateResult result = new OperateResult();

                if (fileName != null)
                {
                    // The folder path is built the same way as in UploadExcel, so the lookup finds
                    // only files uploaded by the same user.
                    string path = WebSite.EnterpricePhysicalPath + "/" + UserState.User.UserId + "/userImportData/";
                    string filePath = System.IO.Path.Combine(path, fileName);
                    if (FileOperate.IsExistFile(filePath))
                    {
                        string fileExt = System.IO.Path.GetExtension(filePath);
                        #region 文档检测...
                        if (strError.Length > 0)
                        {
                            result.HasError = true;
                            result.Message = strError.ToString();
                        }
                        else
                        {
                            // ExcelImport receives the file name, the program and the shared
                            // result object, and returns the rows to insert. They are written by
                            // the same procTrainAccount call that ImportUserData uses.
                            DataTable userListdt = ProTrainAccountBiz.ExcelImport(fileName, TrainId, result, UserState);
                            SqlHelper helper = new SqlHelper(WebSite.CurrentDatabaseName);
                            SqlParameter parm = new SqlParameter("@c", SqlDbType.Structured);
                            parm.Value = userListdt;
                            int count = helper.ExecteNonQuery(CommandType.StoredProcedure, "procTrainAccount", parm);
                            result.MapData.Add("count", count);
                        }
                        #endregion
                    }
                    else
                    {
                        result.HasError = true;
                        // Returned when the file named by the client is not found in the user's
                        // import folder.
                        result.Message = "请确认上传文件是否存在";
                    }

                }
                return Json(result);
            }


            [UserRight(ReplaceAction = "Edit", CheckRight = true), HttpPost]
            public ActionResult UploadExcel(HttpPostedFileBase fileData)
            {
                // Saves an uploaded spreadsheet into the current user's userImportData folder and
                // reads a sheet to preview its rows. ImportData does the actual writing later.
                StringBuilder strError = new StringBuilder();
                string path = WebSite.EnterpricePhysicalPath + "/" + UserState.User.UserId + "/userImportData/";
                OperateResult result = new OperateResult();
                try
                {
                    // A missing or zero-length upload returns at once. Otherwise the per-user
                    // folder is created if it does not exist yet.
                    if (fileData == null || fileData.ContentLength < 1)
                    {
                        result.HasError = true;
                        result.Message = "未发现上传的文件";

                        return Json(result);
                    }
                    else if (!FileOperate.IsExistDirectory(path))
                    {
                        FileOperate.CreateDirectory(path);
                    }
                    string fileName = System.IO.Path.GetFileName(fileData.FileName);
                    string fileExt = System.IO.Path.GetExtension(fileName);
                    string[] excTypeID = ".xls,.xlsx".Split(',');
                    // The extension test is an exact string match against ".xls" and ".xlsx", so
                    // an extension such as ".XLSX" is rejected.
                    if (!excTypeID.Contains(fileExt))
                    {
                        result.HasError = true;
                        result.Message = "导入文件类型不对，只能导入xls和xlsx格式的文件";
                        return Json(result);
                    }
                    string fileContentType = fileData.ContentType;
                    int filesize = fileData.ContentLength;
                    // The file is stored under its original file name, which is what ImportData
                    // looks up later.
                    fileData.SaveAs(System.IO.Path.Combine(path, fileName));
                    DataTable dt = new DataTable();
                    bool issqTQ = false;
                    List<ResQuestionEntity> listq = null;
                    using (ExcelOperate excOp = new ExcelOperate(System.IO.Path.Combine(path, fileName)))
                    {
                        // A null or empty sheet adds a message telling the user to download the
                        // template again and sets HasError. The method still returns the file name
                        // and any preview.
                        DataTable dtSheet = excOp.GetNumSheetToDataTable(2);
                        if (dtSheet == null || dtSheet.Rows.Count == 0)
                        {
                            strError.Append("加载文档出错,系统无法识别该文档!或未填写导入数据！请重新下载模版导入." + "\n");
                            result.HasError = true;
                        }
                        // dtlist holds the sheet rows converted by ExcelBiz.ReturnListData for
                        // display, or an empty string when the sheet could not be read.
                        if (dtSheet != null)
                            result.PutValue("dtlist", ExcelBiz.ReturnListData(dtSheet));
                        else
                            result.PutValue("dtlist", "");
                        result.MapData.Add("ImportDataType", "xls");
                    }
                    // The success text is used only when no error text was collected, so Message
                    // carries either the problem or the confirmation.
                    if (strError.ToString() == "")
                    {
                        strError.Append("加载文档成功！格式检查没有发现问题！");
                    }
                    result.Message = strError.ToString();
                    result.ResultObject = fileName;
                }
                catch (Exception e)
                {
                    // Any failure while saving or reading the file replaces the whole result with
                    // the exception's OperateResult, so the file name is not returned.
                    result = e.ToOperateResult();
                }
                return Json(result);
            }
            #endregion 
            [HttpPost]
            public JsonResult MarkTrain(string ids, string markIds)
            {
                // Updates the mark relations in the "Program" category for the given ids. Edit's
                // POST also calls this method directly and ignores the JsonResult it returns.
                OperateResult result = new OperateResult();
                result = MarkSettingBiz.UpdateMark(ids, markIds, "Program");
                return Json(result);
            }

            [HttpPost]
            public JsonResult DeleteMark(int markRelationId)
            {
                // Removes one mark relation by its own id and returns the business-layer result.
                var result = MarkRelationBiz.DeleteMarkRelation(markRelationId);
                return Json(result);
            }

            //刷新标记
            public JsonResult MarkRefresh(int id)
            {
                // Builds the HTML for the mark bar: a span for every "Program" mark, then a hidden
                // hidMark input and the set and refresh buttons. The fragment is returned as a
                // JSON string.
                StringBuilder sb = new StringBuilder();
                try
                {
                    var listMark = MarkSettingBiz.GetMark("Program", true);
                    var markList = MarkSettingBiz.GetMarkByProductId(Convert.ToInt32(id));
                    foreach (var mark in listMark)
                    {
                        // A mark not found in the program's own marks is plain. One that is found
                        // gets class 'active' so it shows as selected. Mark keys are HTML-encoded
                        // before they are placed in the markup.
                        if (markList.Find(d => d.MarkId == mark.MarkId) == null)
                        {
                            sb.AppendLine("<span itemid=" + mark.MarkId + ">" + HttpUtility.HtmlEncode(mark.MarkKey) + "</span>");
                        }
                        else
                        {
                            sb.AppendLine("<span itemid=" + mark.MarkId + " class='active'>" + HttpUtility.HtmlEncode(mark.MarkKey) + "</span>");
                        }
                    }
                    var strId = string.Empty;
                    foreach (var item in markList)
                    {
                        // Each id is followed by a comma. For example, marks 3 and 7 give "3,7,",
                        // which is the trailing comma that Edit's POST trims from hidMark.
                        strId = strId + item.MarkId + ",";
                    }
                    sb.AppendLine("<input type='hidden' id='hidMark' name='hidMark' value='" + strId + "'>");
                    sb.AppendLine("<div class='btn-group'>");
                    sb.AppendLine("<a href='javascript:void(0);'><span class='glyphicon glyphicon-edit' aria-hidden='true' onclick='SetMark()' title='设置标记'>设置标记</span></a>");
                    sb.AppendLine("<a href='javascript:void(0);'><span class='glyphicon glyphicon-refresh' aria-hidden='true' onclick='MarkRefresh()' title='刷新'>刷新</span></a>");
                    sb.AppendLine("</div>");
                }
                catch (Exception)
                {
                    // On any exception the fragment is just whatever was built before the failure
                    // plus a blank line, and no error is reported to the client.
                    sb.AppendLine("");
                }
                return Json(sb.ToString());
            }
        }
    }
}
