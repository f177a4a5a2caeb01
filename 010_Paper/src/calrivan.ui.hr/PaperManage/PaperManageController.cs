/*
 * Serves the back-office screens for exam papers: searching, creating, editing, deleting, auditing
 * and voiding papers; configuring each paper's question-type nodes and the questions under them;
 * defining random-draw item rules; tagging papers with marks; and exporting a paper to Word. Each
 * action reads route or form values, builds SQLQuery filters or deserializes JSON lists posted by
 * the page, and delegates to static Biz classes. Most actions answer with an OperateResult
 * serialized as JSON. List actions return a partial view to Ajax callers and a full view
 * otherwise. SavePaper and SaveRandPaper first persist the data and then write JSON files under
 * WebSite.EnterpricePhysicalPath, and LoadPaper later reads those same files back, so the folder
 * layout built in these three actions must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.IO;
using System.Web.Mvc;
using calrivan.model.framework;
using calrivan.entity.hr;
using calrivan.entity.hr.ViewEntity;
using System.Security.Principal;
using calrivan.tools;
using calrivan.control;
using calrivan.model.hr;
using Newtonsoft.Json;
using calrivan.model.manage;
using calrivan.entity.framework;
namespace calrivan.ui.hr.PaperManage
{
   /// <summary>
   /// Controller behind the paper management pages; BaseController supplies UserState and
   /// GetRequestFormValue, which the actions pass on to the Biz layer for auditing and form access.
   /// </summary>
   public class PaperManageController: BaseController
    {
        // 构建抽取题型要求
        private List<SQLQuery> GetRandItemSQLQueryList()
        { 
            // The list is always returned empty, so ResPaperItemIndex pages over draw items
            // without any filter condition.
            List<SQLQuery> QueryList = new List<SQLQuery>();
            return QueryList;
        }

        /// <summary>
        /// 题型索引页
        /// </summary>
        /// <returns></returns>
       public ActionResult ResPaperItemIndex(int pageIndex = 1, int pageSize = 10)
        {
            List<SQLQuery> _queryList = null;
            _queryList = GetRandItemSQLQueryList();

            // A null or empty filter list, as produced above, leaves the paging query unfiltered;
            // pageIndex and pageSize default to 1 and 10.
            PagedList<ResPaperItem> _paperItemList = ResPaperItemBiz.GetResPaperItemViewByPaging(_queryList, pageIndex, pageSize);
            // Ajax paging requests get only the _Index partial so the caller can swap in the list
            // markup; a normal request renders the full page around it.
            if (Request.IsAjaxRequest())
                return PartialView("_Index", _paperItemList);
            else
                return View(_paperItemList);
        }

        /// <summary>
        /// 抽题题型编辑
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [UserRight(ReplaceAction = "Edit")]
        public ActionResult ExamRandmItme(long? id = 0)
        {
            // id defaults to 0 when the request omits it, so .Value reads 0 in that case.
            List<ResPaperNode> paperNodeList = ResQuestionTypeBiz.QueryQuestionList(id.Value);

            // The node list reaches the partial through ViewBag, and the partial is rendered
            // without a model.
            ViewBag.QueryQuestionTypeList = paperNodeList;
            return PartialView("_ExamRandmItme");
        }

        /// <summary>
        /// 获取抽取试题的详细(单个题型)
        /// </summary>
        /// <param name="id"></param>
        /// <param name="qtypeid"></param>
        /// <returns></returns>
        [HttpPost]
        [UserRight(ReplaceAction = "Edit")]
        public ActionResult ExamTypeRandmItme(long? id = 0, long? qtypeid = 0)
        {
            OperateResult operateResult = new OperateResult();
            // Both lists go back in one JSON payload; the page reads them by the MapData keys
            // listItem and listItemQNums.
            operateResult.MapData.Add("listItem", ResPaperItemBiz.QueryResPaperItem(id.Value, qtypeid.Value));

            operateResult.MapData.Add("listItemQNums", ResPaperItemBiz.GetQuestionByCatalogAndQType(id.Value, qtypeid.Value));

            return Json(operateResult);
        }

        /// <summary>
        /// 删除抽题题型
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost]
        [UserRight(ReplaceAction = "Edit")]
        public ActionResult DelResPaperItem(string id = "")
        {
            if (string.IsNullOrEmpty(id))
            {
                // An empty id is rejected here, before the Biz layer is called, with an error
                // result the page can show.
                return Json(new OperateResult { HasError = true, Message = "参数丢失" });
            }
            return Json(ResPaperItemBiz.DelResPaperListItemById(id, this.UserState));
        }

        [UserRight(ReplaceAction = "Edit")]
        [HttpPost]
        public ActionResult EditPaperItem(ResPaperItem resPaperItem)
        {
            // The catalog fields are cleared before the save, so this action stores the item
            // without a catalog whatever the form posted; UpdateCatalogPaperItem is the action
            // here that passes a catalog id for an item.
            resPaperItem.CatalogId = "";
            resPaperItem.CatalogName = "";
            OperateResult operateResult = ResPaperItemBiz.OpeateResPaperItem(resPaperItem, this.UserState);
            // The item is echoed back together with a placeholder catalog label, so the page can
            // redraw the edited row and reset its catalog text.
            operateResult.MapData.Add("resPaperItem", resPaperItem);
            operateResult.MapData.Add("CatalogName", "请选择目录");
            if (!operateResult.HasError)
            {
                // On success an empty hardgrade value is sent under the same key that
                // GetRandPaperItem fills, which lets the page clear its difficulty list.
                operateResult.MapData.Add("hardgrade", "");
            }
            return Json(operateResult);

        }

        /// <summary>
        /// 题型编辑页面
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet]
        [UserRight(ReplaceAction = "Edit")]
        public ActionResult ResPaperItemEdit(int? id = 0)
        {
            // id defaults to 0; when no item comes back, an empty ResPaperItem is shown, so the
            // same view also works as a create form.
            ResPaperItem resPaperItem = ResPaperItemBiz.GetResPaperItemById(id.Value);

            if (resPaperItem == null)
            {
                resPaperItem = new ResPaperItem();
            }
            return View(resPaperItem);
        }

        /// <summary>
        /// 获取目录下的所以难度(单个题型)
        /// </summary>
        /// <param name="catalogpath">路径id</param>
        /// <param name="typeid"></param>
        /// <returns></returns>
        [UserRight(ReplaceAction = "Edit")]
        public ActionResult GetRandPaperItem(string catalogpath = "",long? typeid = 0)
        {
            OperateResult operateResult = new OperateResult();
            // The catalog path is passed through unchanged, and the result goes under the
            // hardgrade key that the page reads.
            operateResult.MapData.Add("hardgrade", ResPaperItemBiz.QueryItemByCatalog(catalogpath,typeid.Value)); 

            return Json(operateResult);
        }

        /// <summary>
        ///   (题型下拉刷新)
        /// </summary>
        /// <param name="Itemid"></param>
        /// <param name="typeid"></param>
        /// <returns></returns>
        [UserRight(ReplaceAction = "Edit")]
        public ActionResult GetRandPaperDropItem(long? Itemid = 0,long? typeid=0)
        { 
            OperateResult operateResult = new OperateResult();
            string catalogpath = "";

            // The container is disposed when the using block ends, so only the plain CatalogIds
            // string is carried out of it.
            using (EntityHrContainer cont = new  EntityHrContainer())
			{
                // FirstOrDefault yields null when no row has this PaperItemId, for example when
                // Itemid is 0; catalogpath then stays empty.
                var paperitem = cont.ResPaperItem.Where(p => p.PaperItemId == Itemid).FirstOrDefault();
                if (paperitem!=null)
			    { 
                    // This reads CatalogIds, whereas SelectItemCatalog reads CatalogId for its
                    // preselection.
                    catalogpath = paperitem.CatalogIds;
                }
			}  
            // With no stored catalog path the catalog query is skipped and an empty string is
            // sent, so the page always finds the hardgrade key.
            if (!string.IsNullOrEmpty(catalogpath))
            { 
                 operateResult.MapData.Add("hardgrade", ResPaperItemBiz.QueryItemByCatalog(catalogpath, typeid.Value));
            }
            else
                operateResult.MapData.Add("hardgrade", "");

            ActionResult ar = Json(operateResult);

            return ar;
        }

        /// <summary>
        /// 题型编辑
        /// </summary>
        /// <param name="stringfiy">题型集</param>
        /// <returns></returns>
        [UserRight(ReplaceAction = "Edit")]
        [HttpPost]
        public ActionResult ResPaperItemEditList(string stringfiy = "")
        {
            // stringfiy must hold a JSON array of ResPaperItem; malformed JSON makes JsonConvert
            // throw, and nothing here catches it.
            if (string.IsNullOrEmpty(stringfiy))
            {
                return Json(new OperateResult { HasError = true, Message = "参数丢失！" });
            } 
            return Json(ResPaperItemBiz.ResPaperItemEditList(JsonConvert.DeserializeObject<List<ResPaperItem>>(stringfiy)));
        }

        [UserRight(ReplaceAction = "Edit")]
        public ActionResult SelectItemCatalog(long? itemid = 0, string catalogid = "",long? Qtype=0)
        {
            // Serialized to a JSON string so the view can embed it directly in script.
            ViewBag.QuestionKnowledge = JsonConvert.SerializeObject(ResPaperItemBiz.GetQuestionTypeById());
            ViewBag.Itemid = itemid;
            // Defaults to an empty string, so the view still gets a value when itemid matches no
            // row.
            ViewBag.ChooseInfo = "";
            using (EntityHrContainer cont = new EntityHrContainer())
			{
				var ResPaper = cont.ResPaperItem.Where(p=>p.PaperItemId==itemid).FirstOrDefault();

				if (ResPaper!=null)
				{
                    // The item's current CatalogId is handed to the view so that catalog can be
                    // shown as already chosen.
                    ViewBag.ChooseInfo = ResPaper.CatalogId; 
				}
			}
            return View();

        }

        /// <summary>
        /// 保存抽取题集
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [UserRight(ReplaceAction = "Edit")]
        [HttpPost]
        public ActionResult SaveRandPaper(long? id = 0, string ItemList = "")
        {
            // Requires a nonzero paper id and a nonempty item list before anything is saved.
            if (id == 0 || string.IsNullOrEmpty(ItemList))
            {
                return Json(new OperateResult { HasError = true, Message = "参数丢失！请退出编辑，再进行编辑！" });
            }
            // The item rules are saved first. The JSON files are rebuilt only if that save reports
            // no error, so a failed save leaves the existing files in place.
            OperateResult operateResult = ResPaperItemBiz.ResPaperItemEditList(JsonConvert.DeserializeObject<List<ResPaperItem>>(ItemList));
            if (!operateResult.HasError)
            {
                //创建json文件
                string jsonPath = string.Format("{0}/RsExam/PaperRandJson/{1}/", WebSite.EnterpricePhysicalPath, id);
                // The folder is emptied before regeneration, so files from an earlier run do not
                // remain next to the new ones and cannot still be loaded through LoadPaper.
                FileOperate.DeleteDirectory(jsonPath);
                // The file-creation result replaces the save result, so the page sees an error if
                // this step fails even though the items were already saved.
                operateResult = ResExamBiz.CreateExamRandPaperJson(jsonPath, id.Value, UserState, 10,true);
            }
           
            return Json(operateResult);
        }

        /// <summary>
        /// 保存抽取题集
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [UserRight(ReplaceAction = "Edit")]
        [HttpPost]
        public ActionResult EditRandPaper(long? id = 0, string ItemList = "")
        {
            // Same validation as SaveRandPaper, but only the item rules are saved. The
            // random-paper JSON files are not rebuilt, so LoadPaper keeps serving the earlier
            // files until SaveRandPaper runs.
            if (id == 0 || string.IsNullOrEmpty(ItemList))
            {
                return Json(new OperateResult { HasError = true, Message = "参数丢失！请退出编辑，再进行编辑！" });
            }
            OperateResult operateResult = ResPaperItemBiz.ResPaperItemEditList(JsonConvert.DeserializeObject<List<ResPaperItem>>(ItemList));

            return Json(operateResult);
        }

        /// <summary>
        /// 抽题试卷预览(题型，试题，答案)
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="pid"></param>
        /// <returns></returns>
        [UserRight(ReplaceAction = "PaperView")]
        public ActionResult PaperRandom(int pageIndex = 1, int pageSize = 10, long pid = 0)
        {
            
            // pid is a long, so the text placed into the PaperId condition is always numeric; the
            // default pid of 0 is still used as the filter value.
            PagedList<ResRandPaperEntity> list = ResRandPaperBiz.GetResRandPaperViewByPaging(new List<SQLQuery>() { new SQLQuery("ResRandPaper.PaperId ={0}",pid.ToString()) }, pageIndex, pageSize);
            if (Request.IsAjaxRequest())
                return PartialView("_RandomPaperList", list);
            else
                return View(list);
        }

        /// <summary>
        /// 更新预览（保存）
        /// </summary>
        /// <returns></returns>
        [UserRight(ReplaceAction = "Edit")]
        public ActionResult UpdateCatalogPaperItem(string  Catalogid,string jsondata,long? itemid=0)
        {
            // An itemid of 0, which is also the default when the parameter is absent, is rejected
            // before any update.
            if (itemid==0)
            {
                return Json(new OperateResult { HasError =true, Message="参数丢失"});
            }
            // Only the empty string is mapped to "0"; a null Catalogid is passed on unchanged.
            if (Catalogid == "")
            {
                Catalogid = "0";
            }
            return Json(ResPaperItemBiz.EditCatalogPaperItem(Catalogid, jsondata, itemid.Value));
        }


        /// <summary>
        /// 试卷查询（题库查询）
        /// </summary>
        /// <returns></returns>
        private List<SQLQuery> GetSQLQueryList()
        {
            // 构建查询条件 材料名称
            List<SQLQuery> QueryList = new List<SQLQuery>();
            // The search text and the choice of column come from the posted form, not from action
            // parameters, so paging requests must post them again.
            string searchKey = base.GetRequestFormValue("txtSearchKey");
            string cho = base.GetRequestFormValue("hidChoose");

            // hidChoose equal to PaperNo makes the search key match the paper number; any other
            // value, including empty, matches the paper name.
            if (cho != "PaperNo")
            {
                if (!string.IsNullOrEmpty(searchKey))
                {
                    // Single quotes are doubled to keep the value inside the SQL literal, e.g.
                    // O'Neil becomes O''Neil in the LIKE pattern '%O''Neil%'.
                    QueryList.Add(new SQLQuery(" PaperName like '%{0}%'", searchKey.Replace("'", "''"))); 
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(searchKey))
                {
                    QueryList.Add(new SQLQuery(" PaperNo like '%{0}%'", searchKey.Replace("'", "''")));
                }
            }

            //目录
            string catalogpath = base.GetRequestFormValue("txtCatalogIdPath");
            if (!string.IsNullOrEmpty(catalogpath))
                {
                    // The catalog path is matched as a substring of CatalogIdPath, using the same
                    // quote doubling as the search key.
                    QueryList.Add(new SQLQuery(" CatalogIdPath LIKE '%{0}%'", catalogpath.Replace("'", "''")));
                }
            string StatusCode = base.GetRequestFormValue("StatusCode");
            if (!string.IsNullOrEmpty(StatusCode))
            {

                // Unlike the other conditions, the status is an exact match rather than a LIKE.
                QueryList.Add(new SQLQuery(" StatusCode ='{0}'", StatusCode.Replace("'", "''")));
            }

            return QueryList;
        }
        /// <summary>
        /// 试卷索引页
        /// </summary>
        /// <returns></returns>
        public ActionResult Index(int pageIndex = 1, int pageSize = 10)
        {
            List<SQLQuery> _queryList = null;
            _queryList = GetSQLQueryList();

            // The filters built above are passed to the paging query, and the result feeds either
            // the search partial or the full index view.
            PagedList<ResPaperEntity> _resPaperList = ResPaperBiz.GetResPaperViewByPaging(_queryList, pageIndex, pageSize);
            if (Request.IsAjaxRequest())
                return PartialView("_IndexSearchPost", _resPaperList);
            else
                return View(_resPaperList);
        }
        /// <summary>
        /// 构建筛选试卷结构化列表
        /// </summary>
        /// <returns></returns>
        private List<SQLQuery> GetChooseSQLQueryList()
        {
            // 构建查询条件 试卷名称
            List<SQLQuery> QueryList = new List<SQLQuery>();
            // 目录
            string catalogpath = base.GetRequestFormValue("txtQuestionCatalogIdPath");
            // This reads txtQuestionCatalogIdPath, a different form field from the
            // txtCatalogIdPath used by GetSQLQueryList.
            if (!string.IsNullOrEmpty(catalogpath))
            {
                QueryList.Add(new SQLQuery(" CatalogIdPath LIKE '%{0}%'", catalogpath.Replace("'", "''")));
            }

            // 获取查询条件(试卷名称)
            string searchKey = base.GetRequestFormValue("txtSearchKey");
            if (!string.IsNullOrEmpty(searchKey))
            {
                QueryList.Add(new SQLQuery(" PaperName LIKE '%{0}%'", searchKey.Replace("'", "''")));
            }

            //**试卷状态为开启状态
            QueryList.Add(new SQLQuery("StatusCode=4"));
            return QueryList;


        }
        /// <summary>
        /// 选择试卷
        /// </summary>
        /// <param name="trainId"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        [UserRight(ReplaceAction = "Edit")]
        public ActionResult ChoosePaper(long? trainId = 0, string selectType = "single", int pageIndex = 1, int pageSize = 10)
        {
            List<SQLQuery> _queryList = null;
            _queryList = GetChooseSQLQueryList();
            // selectType and trainId are only passed through to the view; they do not affect the
            // query.
            ViewBag.selectType = selectType;
            ViewBag.TrainId = trainId;
            PagedList<ResPaperEntity> _resPaperList = ResPaperBiz.GetResPaperViewByPaging(_queryList, pageIndex, pageSize);
            if (Request.IsAjaxRequest())
                return PartialView("_ChoosePaper", _resPaperList);
            else
                return View(_resPaperList);
        }


        /// <summary>
        /// 删除试卷
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Del(int id)
        {
            // Deletes a single paper by its int id, with the current user passed on for the Biz
            // layer.
            return Json(ResPaperBiz.DelResPaperById(id, UserState));
        }
        /// <summary>
        /// 批量删除试卷
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ActionResult DeletePaperByPaperIds(int id)
        {
            OperateResult oRes = new OperateResult();
            string paperList = base.GetRequestFormValue("paperList");
            // When the form carries a paperList, those papers are deleted and the id argument is
            // ignored; without it, only the paper with that id is deleted.
            if (!string.IsNullOrEmpty(paperList))
            {
                //进行转换 
                List<ResPaper> rpList = JsonConvert.DeserializeObject<List<ResPaper>>(paperList);
                oRes = ResPaperBiz.DeletePaperObj(rpList, UserState);
                return Json(oRes);
            }
            return Json(ResPaperBiz.DelResPaperById(id, UserState));
        }

         
        /// <summary>
        /// 批量删除试卷
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ActionResult DeleteBatchPaper()
        {
            OperateResult oRes = new OperateResult();
            string paperList = base.GetRequestFormValue("paperList");
            // With no paperList, a freshly constructed OperateResult is returned and nothing is
            // deleted.
            if (!string.IsNullOrEmpty(paperList))
            {
                //进行转换 
                List<ResPaper> rpList = JsonConvert.DeserializeObject<List<ResPaper>>(paperList);
                oRes = ResPaperBiz.DeleteBatchPaper(rpList, UserState);
                return Json(oRes);
            }


            return Json(oRes);
        }

        /// <summary>
        /// 编辑
        /// </summary>
        /// <param name="resPaper"></param>
        /// <param name="PhotoEntity"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Edit(ResPaper resPaper,Photoinfo PhotoEntity)
        {
            OperateResult oRes = new OperateResult();
            try
            {
               

                 // The paper is saved first; the returned result is what the page receives unless
                 // a later step throws.
                 oRes = ResPaperBiz.OpeateResPaper(resPaper,PhotoEntity, UserState);

                 //操作标记关系（先清空在加入）
                 string hidMark = GetRequestFormValue("hidMark");
                 // Mark ids arrive comma-separated; a trailing comma is trimmed, e.g. "3,7,"
                 // becomes "3,7", before they are applied through MarkExaminationPaper, whose
                 // JsonResult is discarded.
                 if (!String.IsNullOrWhiteSpace(hidMark.Trim()))
                 {
                     hidMark = hidMark.TrimEnd(',');
                     MarkExaminationPaper(resPaper.PaperId.ToString(), hidMark);
                 }
                 //执行修改关系
                 MarkRelationBiz.DeleteMarkRelation(resPaper.PaperId.ToString(), hidMark);
            }
            catch (Exception ex)
            {
                // Any exception from the save or from the mark calls replaces the result with one
                // built from the exception.
                oRes = ex.ToOperateResult();
            }
            return Json(oRes);
        }
        /// <summary>
        /// 编辑试卷
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet]
        public ActionResult Edit(long? id = 0)
        {
            var Id = id.Value;
            ResPaperEntity resPaper = null;
            // An id of 0, the default, starts a new paper whose PaperNo is taken from the next
            // value of the ResPaper.PaperNo column sequence.
            if (Id == 0)
            {
                resPaper = new ResPaperEntity();
                resPaper.PaperNo = ColumnBiz.GetNextColumnCodeValue("ResPaper", "PaperNo");
            }
            else
            {
                resPaper = ResPaperBiz.GetResPaperById(Id);
            }
            
            // Runs on every GET, for both new and existing papers, before the view data is
            // prepared.
            UserBiz.DeleteUserTemFolder(base.UserState.User.UserId, "");
            PhotoTypeEntity p = PhotoTypeEntity.GetPhotoTypeEntity("rspaper");
            // For a new paper this uses the PaperId of the freshly constructed entity.
            p.SourceImageUrl = ResPaperBiz.GetImage(resPaper.PaperId, "");

            ViewBag.MarkList = MarkSettingBiz.GetMark("ExaminationPaper", true);
             
            // PaperId is narrowed with Convert.ToInt32, which throws OverflowException for ids
            // above Int32.MaxValue.
            ViewBag.SelectMarkList = MarkSettingBiz.GetMarkByProductId(Convert.ToInt32(resPaper.PaperId));
            ViewBag.PhotoTypeEntity = p;
            return View(resPaper);

        }

        /// <summary>
        /// 获取试卷各个题型
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost]
        [UserRight(ReplaceAction = "Edit")]
        public ActionResult ExamQuestionType(long? id = 0)
        {
            ViewBag.QueryQuestionTypeList = ResQuestionTypeBiz.QueryQuestionTypeList();
            ViewBag.CheckHasQuestion = ResPaperNodeBiz.CheckHasQuestion(id.Value);
            // The question types, the question check and the paper's nodes feed one partial: the
            // first two through ViewBag, the nodes as its model.
            return PartialView("_ExamQuestionType", ResPaperNodeBiz.QueryResPaperNode(id.Value));
        }

        /// <summary>
        /// 验证试卷号是否唯一
        /// </summary>
        /// <param name="code">试卷号</param>
        /// <param name="pid">试卷ID</param> 
        /// <returns></returns>
        [HttpPost]
        [UserRight(ReplaceAction = "Edit")]
        public ActionResult ValitaePaperNo(string code = "",long? pid = 0)
        {
            // pid defaults to 0 and is passed on together with the code.
            return Json(ResPaperBiz.ExitPaperNoByCode(code, pid.Value));
        }
        /// <summary>
        /// 试卷模型配置
        /// </summary>
        /// <param name="resPaperNode"></param>
        /// <returns></returns>
        [HttpPost]
        [UserRight(ReplaceAction = "Edit")]
        public ActionResult EditQuestionType(ResPaperNode resPaperNode)
        {
            return Json(ResPaperNodeBiz.OpeateResPaperNode(resPaperNode,UserState));
        }

        /// <summary>
        /// 删除试卷模型配置
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost]
        [UserRight(ReplaceAction = "Edit")]
        public ActionResult DelResPaperNode(long? id = 0)
        {
            // Both null and 0 are rejected before .Value is read.
            if (id == 0 || id == null)
                return Json(new OperateResult { HasError = true, Message = "参数丢失！" });
            return Json(ResPaperNodeBiz.DelResPaperNodeById(id.Value, this.UserState));
        }

        /// <summary>
        /// 按试卷模型排序
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [UserRight(ReplaceAction = "Edit")]
        public ActionResult OrderPaperQuestionType()
        {
            //更新的json数据
            string listStr = base.GetRequestFormValue("listStr");
            if (string.IsNullOrEmpty(listStr))
            {
                return Json(new OperateResult { HasError = true, Message = "参数丢失！" });
            }
            // listStr must be a JSON array of ResPaperNode; an empty array is answered with a
            // failure and is never sent to the Biz layer.
            List<ResPaperNode> listRPN = JsonConvert.DeserializeObject(listStr, typeof(List<ResPaperNode>)) as List<ResPaperNode>;
            if (listRPN.Count > 0)
                return Json(ResPaperNodeBiz.OperatePaperQuestionType(listRPN, 0, "false"));
            else
                return Json(new OperateResult { HasError = true, Message = "操作失败！" });
        }

        /// <summary>
        /// 按试卷模型排序
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [UserRight(ReplaceAction = "Edit")]
        public ActionResult EditPaperQuestionType()
        {
            //更新的json数据
            string listStr = base.GetRequestFormValue("listStr");
            // isUpdate is forwarded as the raw form string, not parsed.
            string isUpdate = base.GetRequestFormValue("isUpdate");
            if (string.IsNullOrEmpty(listStr))
            {
                return Json(new OperateResult { HasError = true, Message = "参数丢失！" });
            }
            List<ResPaperNode> listRPN = JsonConvert.DeserializeObject(listStr, typeof(List<ResPaperNode>)) as List<ResPaperNode>;
            if (listRPN.Count > 0)
                return Json(ResPaperNodeBiz.OperatePaperQuestionType(listRPN, 1, isUpdate));
            else
                return Json(new OperateResult { HasError = true, Message = "操作失败！" });
        }

        /// <summary>
        ///    (试卷试题)获取试卷题型下的抽取试题的详细(全部)
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost]
        [UserRight(ReplaceAction = "Edit")]
        public ActionResult ExamQuestion(long? id = 0)
        {

            List<ResPaperNode> paperNodeList = ResQuestionTypeBiz.QueryQuestionList(id.Value);
            ViewBag.QueryQuestionTypeList = paperNodeList;
            // The first node's questions are shown initially; when the paper has no nodes, 0 is
            // passed as the node id.
            return PartialView("_ExamQuestion", ResPaperNodeQuestionBiz.QueryResPaperNodeQuestion(id.Value, (paperNodeList != null && paperNodeList.Count > 0) ? paperNodeList[0].PaperNodeId : 0));
        }

        /// <summary>
        ///    (试卷试题)获取试卷题型下的抽取试题的详细(单个题型)
        /// </summary>
        /// <param name="id"></param>
        /// <param name="qtypeid"></param>
        /// <returns></returns>
        [HttpPost]
        [UserRight(ReplaceAction = "Edit")]
        public ActionResult ExamTypeQuestion(long? id = 0, long? qtypeid = 0)
        {
            // Loads the questions of one node, the one chosen on the page by qtypeid.
            return PartialView("_ExamTypeQuestion", ResPaperNodeQuestionBiz.QueryResPaperNodeQuestion(id.Value, qtypeid.Value));
        }


        /// <summary>
        /// 添加题集对应的题
        /// </summary>
        /// <param name="resPaperNodeQuestion"></param>
        /// <returns></returns>
        [HttpPost]
        [UserRight(ReplaceAction = "Edit")]
        public ActionResult InsertPaperQuestion(ResPaperNodeQuestion resPaperNodeQuestion)
        {
            List<ResPaperNodeQuestion> list = new List<ResPaperNodeQuestion>();
            // A single question is wrapped in a list so that the same Biz method serves both this
            // action and InsertPaperQuestionList.
            list.Add(resPaperNodeQuestion);
            return Json(ResPaperNodeQuestionBiz.OpeateResPaperNodeQuestion(list,UserState));
        }


        /// <summary>
        /// 添加题集字符串对应的题
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [UserRight(ReplaceAction = "Edit")]
        public ActionResult InsertPaperQuestionList()
        {

            string  hidlist = base.GetRequestFormValue("listquestion");

            if (string.IsNullOrEmpty(hidlist))
                return Json(new OperateResult {HasError=true,Message="参数丢失" });
            // listquestion must be a JSON array of ResPaperNodeQuestion; malformed JSON throws
            // here uncaught.
            var listquestion = JsonConvert.DeserializeObject<List<ResPaperNodeQuestion>>(hidlist);
            return Json(ResPaperNodeQuestionBiz.OpeateResPaperNodeQuestion(listquestion, this.UserState));
        }
        


        /// <summary>
        /// 删除题集对应的题
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost]
        [UserRight(ReplaceAction = "Edit")]
        public ActionResult DelResPaperNodeQuestion(long? id = 0,long? nodeid=0)
        {
            // Both the question id and the node id must be present and nonzero.
            if (id == 0 || id == null || nodeid == 0 || nodeid == null)
                return Json(new OperateResult { HasError = true, Message = "参数丢失" });
            return Json(ResPaperNodeQuestionBiz.DelResPaperNodeQuestionById(id.Value, nodeid.Value, this.UserState));
        }

        /// <summary>
        /// 批量删除试卷下的题
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost]
        [UserRight(ReplaceAction = "Edit")]
        public ActionResult DelResPaperNodeListQuestion(string id = "", long? nodeid = 0)
        {
            // id is a string here and is passed unchanged to the list-based delete.
            if (string.IsNullOrEmpty(id) || nodeid == 0 || nodeid == null)
            {
                return Json(new OperateResult { HasError = true, Message = "参数丢失" });
            }
            return Json(ResPaperNodeQuestionBiz.DelResPaperNodeQuestionByListId(id, nodeid.Value, this.UserState));
        }

        /// <summary>
        /// 抽取试卷编辑
        /// </summary>
        /// <param name="stringfiy">题型集</param>
        /// <returns></returns>
        [UserRight(ReplaceAction = "Edit")]
        [HttpPost]
        public ActionResult PaperNodeQuestionEditList(string stringfiy = "",long? nodeid=0)
        {
            if (string.IsNullOrEmpty(stringfiy) || nodeid == 0 || nodeid == null)
            {
                return Json(new OperateResult { HasError = true, Message = "参数丢失！" });
            } 
            // The deserialized list is saved against the given node id.
            return Json(ResPaperNodeQuestionBiz.ResPaperNodeQuestionEditList(JsonConvert.DeserializeObject<List<ResPaperNodeQuestion>>(stringfiy),nodeid.Value));
        }

        /// <summary>
        /// 保存抽取试卷
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost]
        [UserRight(ReplaceAction = "Edit")]
        public ActionResult SavePaper(long? id = 0, string QuestionList = "",long? nodeid=0)
        {
            // Requires a nonzero paper id, a question list and a nonzero node id.
            if (id == 0 || string.IsNullOrEmpty(QuestionList) || nodeid == 0 || nodeid == null)
            {
                return Json(new OperateResult { HasError = true, Message = "参数丢失！请退出编辑，再进行编辑！" });
            }
            OperateResult operateResult = new OperateResult();
            operateResult = ResPaperNodeQuestionBiz.ResPaperNodeQuestionEditList(JsonConvert.DeserializeObject<List<ResPaperNodeQuestion>>(QuestionList), nodeid.Value); 
            if (!operateResult.HasError)
            {
                // Runs only after the questions were saved without error. The folder is built by
                // concatenation without a trailing slash, and LoadPaper reads paperJson.json
                // inside it. Unlike SaveRandPaper, no folder is deleted first.
                operateResult = ResExamBiz.CreateExamPaperJson(WebSite.EnterpricePhysicalPath + "/RsExam/PaperJson/" + id, id.Value);
            }


            return Json(operateResult);
        }

        ///保存修改的试卷
        [HttpPost]
        [UserRight(ReplaceAction = "Edit")]
        public ActionResult EditPaper(long? id = 0, string QuestionList = "", long? nodeid = 0)
        {
            if (id == 0 || string.IsNullOrEmpty(QuestionList) || nodeid == 0 || nodeid == null)
            {
                return Json(new OperateResult { HasError = true, Message = "参数丢失！请退出编辑，再进行编辑！" });
            }
            OperateResult operateResult = new OperateResult();
            // Saves the questions only; the paper JSON is not rebuilt, so LoadPaper keeps
            // returning the previous file until SavePaper runs.
            operateResult = ResPaperNodeQuestionBiz.ResPaperNodeQuestionEditList(JsonConvert.DeserializeObject<List<ResPaperNodeQuestion>>(QuestionList), nodeid.Value); 

            return Json(operateResult);
        }

 
        /// <summary>
        ///  抽题试卷预览(题型，试题，答案)
        /// </summary>
        /// <param name="id"></param>
        /// <param name="dataid"></param>
        /// <returns></returns>
        public ActionResult PaperView(long? id = 0,string dataid="")
        { 
          
            ViewBag.Paperid = id; 
            // dataid is HTML-encoded before it reaches the view; LoadPaper decodes the jsonid it
            // receives twice.
            ViewBag.Jsonid = Server.HtmlEncode(dataid); 
            return View();
        }
        /// <summary>
        /// 加载试卷
        /// </summary>
        /// <param name="id"></param>
        /// <param name="jsonid"></param>
        /// <returns></returns>
        [UserRight(ReplaceAction = "PaperView")]
        public ActionResult LoadPaper(long? id = 0,string jsonid = "")
        {
            string jsonfile = "";
            // Without a jsonid the paper's fixed JSON file is loaded; with one, a file from the
            // random-paper folder is loaded.
            if (string.IsNullOrEmpty(jsonid))
            {
                jsonfile = string.Format("{0}/RsExam/PaperJson/{1}/paperJson.json", WebSite.EnterpricePhysicalPath, id);
            }
            else
            {
                // After two HtmlDecode passes only the last path segment is kept, e.g. jsonid
                // "a/b/3" gives "3" and the file {root}/RsExam/PaperRandJson/{id}/3.json.
                jsonfile = string.Format("{0}/RsExam/PaperRandJson/{1}/{2}.json", WebSite.EnterpricePhysicalPath,id,Path.GetFileName(Server.HtmlDecode(Server.HtmlDecode(jsonid))));

            }
            return Json(ResExamBiz.GetPaperJson(jsonfile));
        }
        /// <summary>
        /// 试卷导出word
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [UserRight(ReplaceAction = "PaperView")]
        public ActionResult OutGDPaper(long? id = 0)
        {
            //先获取选中的试卷进行试卷转换word
            DocxPaperInfo docxQuenstion = ResPaperBiz.OutGDWordInfo(id.Value, UserState);
            // The docx is streamed only when the export info has a department list and no error;
            // otherwise the view is rendered with the same object so its error can be shown.
            if (docxQuenstion.DocxDepInfoList != null && !docxQuenstion.HasError)
            {
                //word导出
                return File(QuestionOperate.CreateQuestion(docxQuenstion, false), "application/msword", docxQuenstion.PaperName + ".docx");
            }

            return View(docxQuenstion);
        }


        /// <summary>
        /// 试卷审核
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        [HttpPost]
        public JsonResult AuditPaper()
        {
            OperateResult oRes = new OperateResult();
            string paperList = base.GetRequestFormValue("paperList");
          
            string ids = "";
            if (!string.IsNullOrEmpty(paperList))
            {
                //进行转换 
                List<ResPaper> rpList = JsonConvert.DeserializeObject<List<ResPaper>>(paperList);

                foreach (var item in rpList)
                {
                    // Builds a comma list, e.g. papers 5 and 9 give "5,9,", which the TrimEnd
                    // below turns into "5,9".
                    ids = ids + item.PaperId + ",";
                }

                // With no paperList this call is skipped and an empty OperateResult is returned.
                oRes = ResPaperBiz.EditPaperStatusCode(ids.TrimEnd(','), UserState);
            }

            return Json(oRes);
        }

        /// <summary>
        /// 试卷作废
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        [HttpPost]
        public JsonResult InvalidPaper()
        {
            OperateResult oRes = new OperateResult();
            string paperList = base.GetRequestFormValue("paperList");
            string ids = "";
            if (!string.IsNullOrEmpty(paperList))
            {
                //进行转换 
                List<ResPaper> rpList = JsonConvert.DeserializeObject<List<ResPaper>>(paperList);

                foreach (var item in rpList)
                {
                    // Same id joining as in AuditPaper; only the Biz call that receives the list
                    // differs.
                    ids = ids + item.PaperId + ",";
                }

                oRes = ResPaperBiz.EditPaperInvalid(ids.TrimEnd(','), UserState);
            }

            return Json(oRes);
        }

        /// <summary>
        /// 试卷设置标记
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="markIds"></param>
        /// <returns></returns>
        [HttpPost]
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public JsonResult MarkExaminationPaper(string ids, string markIds)
        {
            OperateResult optResult = new OperateResult();
            // Edit and BatchEditPaper also call this action directly and discard the JsonResult it
            // returns.
            optResult = MarkSettingBiz.UpdateMark(ids, markIds, "ExaminationPaper");
            return Json(optResult);
        }

        /// <summary>
        /// 移除试卷指定标记
        /// </summary>
        /// <param name="markRelationId"></param>
        /// <returns></returns>
        [HttpPost]
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public JsonResult DeleteMark(int markRelationId)
        {
            // Removes one mark relation by its own id, not by paper id.
            OperateResult optResult = MarkRelationBiz.DeleteMarkRelation(markRelationId);
            return Json(optResult);
        }
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public JsonResult MarkRefresh(int id)
        {
            StringBuilder strMark = new StringBuilder();
            try
            {
                // All marks of the ExaminationPaper type are listed, and those already related to
                // this paper are marked active.
                List<HgMark> marlList = MarkSettingBiz.GetMark("ExaminationPaper", true);
                List<HgMarkRelation> selMarlList = MarkSettingBiz.GetMarkByProductId(Convert.ToInt32(id));
                foreach (HgMark mark in marlList)
                {
                    if (null == selMarlList.Find(d => d.MarkId == mark.MarkId))
                    {
                        // Unselected marks get a plain span carrying the mark id in an itemid
                        // attribute.
                        strMark.AppendLine("<span itemid=" + mark.MarkId + ">" + mark.MarkKey + "</span>");
                    }
                    else
                    {
                        strMark.AppendLine("<span itemid=" + mark.MarkId + " class='active'>" + mark.MarkKey + "</span>");

                    }
                }
                string strSearchMarkIds = string.Empty;
                foreach (HgMarkRelation item in selMarlList)
                {
                    // Produces a comma-terminated list, e.g. "3,7,", which Edit trims before use.
                    strSearchMarkIds += item.MarkId + ",";
                }
                // This hidden field is the hidMark value that the Edit POST later reads.
                strMark.AppendLine("<input type='hidden' id='hidMark' name='hidMark' value='" + strSearchMarkIds + "'>");

                strMark.AppendLine("<div class='btn-group'>");
                strMark.AppendLine("<a href='javascript:void(0);'><span class='glyphicon glyphicon-edit' aria-hidden='true' onclick='SetMark()' title='设置标记'>设置标记</span></a>");
                strMark.AppendLine("<a href='javascript:void(0);'><span class='glyphicon glyphicon-refresh' aria-hidden='true' onclick='MarkRefresh()' title='刷新'>刷新</span></a>");
                strMark.AppendLine("</div>");
            }
            catch (Exception)
            {
                
                // On an exception only a newline is appended, so any markup built before the
                // failure is still returned.
                strMark.AppendLine("");
            }
            // The HTML fragment is returned as a JSON string rather than as a view.
            return Json(strMark.ToString());
        }

        /// <summary>
        /// 试题编译插件输入框
        /// </summary>
        /// <param name="indexid"></param>
        /// <param name="qid"></param>
        /// <returns></returns>
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public ActionResult DesignComposeScore(long? indexid = 0, long? qid = 0)
        {
            ViewBag.Indexid = indexid;
            // indexid selects the stored node question that holds the saved scores, and qid
            // selects the parent whose child questions are listed.
            ResPaperNodeQuestion nodeQuestion = ResPaperNodeQuestionBiz.GetResPaperNodeQuestionById(indexid.Value);
            List<ResQuestionEntity> questions = ResQuestionBiz.GetQuestionByParentId(qid.Value);
            if (null != nodeQuestion && !string.IsNullOrEmpty(nodeQuestion.ExtendInfo))
            {
                List<ResExamBiz.ComposeInfo> composeInells = JsonConvert.DeserializeObject<List<ResExamBiz.ComposeInfo>>(nodeQuestion.ExtendInfo);
                // Scores are paired by position and copied only where the ids at the same index
                // agree. E.g. children 11, 12, 13 with saved entries 11:5 and 13:3: index 0 takes
                // 5, index 1 finds 12 against 13 and keeps its own score, and the loop stops at
                // the shorter list.
                for (int i = 0; i < composeInells.Count && i < questions.Count; i++)
                {
                    if (questions[i].QuestionId == composeInells[i].Questionid)
                    {
                        questions[i].Score = composeInells[i].Score;
                    }
                }

            }
            return View(questions);
        }
        /// <summary>
        ///  保存编译插件
        /// </summary>
        /// <param name="list"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public ActionResult SaveComposeScore(string list = "", long? id = 0)
        {
            // Both the serialized score list and the node question id are required.
            if (string.IsNullOrEmpty(list) || id == 0 || id == null)
            {
                return Json(new OperateResult { HasError = true, Message = "参数丢失" });
            }
            // The score list string is handed over as received, without being deserialized here.
            return Json(ResPaperNodeQuestionBiz.UpdateNodeQuestionCompseScore(list, id.Value));
        }


        /// <summary>
        /// 批量编辑试卷
        /// </summary>
        /// <returns></returns>
        public ActionResult BatchEditPaper(string idList)
        {
            // The selected ids go to the view as received, and the view starts from an empty
            // ResPaper model.
            ViewBag.idList = idList;
            List<HgMark> markLsit = MarkSettingBiz.GetMark("ExaminationPaper", true);
            ViewBag.MarkList = markLsit;
            ResPaper resPaper = new ResPaper();
            return View(resPaper);
        }

        /// <summary>
        /// 批量编辑试卷提交方法
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public JsonResult BatchEditPaper()
        {
            OperateResult operateResult = new OperateResult();
            try
            {
                // Values are read straight from the posted form rather than through model binding.
                string idList = HttpContext.Request.Form["idList"];
                string hidMark = HttpContext.Request.Form["hidMark"];
                string OutdatedDate = HttpContext.Request.Form["OutdatedDate"];

                string CatalogId = HttpContext.Request.Form["CatalogId"];
                // An empty id list stops the action before any mark or paper change.
                if (string.IsNullOrEmpty(idList))
                {
                    operateResult.HasError = true;
                    operateResult.Message = "数据丢失，请重新操作！";
                    return Json(operateResult);
                }
                if (!string.IsNullOrEmpty(hidMark))
                {
                    // Marks are applied before the paper fields; the JsonResult of that call is
                    // discarded.
                    MarkExaminationPaper(idList, hidMark);
                }

                //执政关系的修改
                operateResult = ResPaperBiz.BatchEditPaper(idList, OutdatedDate, CatalogId);

            }
            catch (Exception ex)
            {
                // Any exception is reported through its message on the same result object.
                operateResult.HasError = true;
                operateResult.Message = ex.Message;
            }
            return Json(operateResult, JsonRequestBehavior.AllowGet);
        }
    }
}
