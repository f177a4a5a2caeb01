/*
 * Serves the admin pages that edit system settings, per-table column settings, per-column option
 * lists and column code conversions. Each area pairs a GET action with POST actions. The GET
 * action loads data through ColumnBiz or SysSettingBiz and renders a view. The POST actions read a
 * JSON string from the form, deserialize it into entity lists, hand it to the business layer and
 * return an OperateResult as JSON. Filters start from PredicateExtensions.True and chain And
 * clauses that compare lowercased names. When nothing is chosen, Setting and Option fall back to
 * the first table, and Option also to that table's first column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using calrivan.model.framework;
using calrivan.entity.framework;
using calrivan.tools;
using Newtonsoft.Json;
namespace calrivan.ui.framework.Controllers.framework
{
    public class ColumnController : BaseController
    {
        #region 基本设置
        /// <summary>
        /// Loads the QuestionPassword value from the SetQuestionPassword group and passes it to the
        /// view as ViewBag.QIsPwd.
        /// </summary>
        public ActionResult BaseSet()
        {
            ViewBag.QIsPwd = SysSettingBiz.GetSysSettingValueByGroupAndKey("SetQuestionPassword", "QuestionPassword");
            return View();
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult BaseSet(string OptionsStr)
        {
            OperateResult result = new OperateResult();
            // A null or empty payload returns an error result without touching any settings.
            if (string.IsNullOrEmpty(OptionsStr))
            {
                result.HasError = true;
                result.Message = "参数丢失";
                return Json(result);
            }
            // The payload must be a JSON array of HgSysSetting. A malformed string throws from
            // JsonConvert, and this action has no catch.
            var saveList = JsonConvert.DeserializeObject<List<HgSysSetting>>(OptionsStr);
            result = SysSettingBiz.SaveSysSetting(saveList);
            return Json(result);
        }
        #endregion
        #region 列设置
        public ActionResult Setting(string tableName = null)
        {
            #region 搜索条件
            // Stays null when no table is named and the table list is empty. In that case
            // GetColumnSettingView receives null.
            Expression<Func<HgColumnSetting, bool>> search = null;
            if (!string.IsNullOrEmpty(tableName))//指定表查看
            {
                search = PredicateExtensions.True<HgColumnSetting>();
                // Both sides are lowercased, so a request for "Users" matches rows stored as
                // "users".
                search = search.And(u => u.TableName.ToLower() == tableName.ToLower());
            }
            else
            {
                var tableList = ColumnBiz.GetColumnSettingTableList();
                ViewBag.TableList = tableList;
                if (tableList.Count > 0)
                {
                    // Uses the Key of the first table entry as the default. Option uses Value of
                    // its own table list instead.
                    var defaultTableName = tableList.First().Key;

                    ViewBag.DefaultTableName = defaultTableName;
                    search = PredicateExtensions.True<HgColumnSetting>();
                    search = search.And(u => u.TableName.ToLower() == defaultTableName.ToLower());

                }
            }
            #endregion
            var resultList = ColumnBiz.GetColumnSettingView(search);
            // Holds only the requested name, so it is null when the default table was picked.
            ViewBag.TableName = tableName;


            // Ajax calls get just the result partial, so the page can refresh its grid in place.
            if (Request.IsAjaxRequest())
                return PartialView("_settingSearchPost", resultList);

            return View(resultList);

        }
        [UserRight(CheckRight = true, ReplaceAction = "Setting")]
        [HttpPost]
        public JsonResult SaveSetting()
        {
            var settingJson = GetRequestFormValue("settingList");
            if (string.IsNullOrWhiteSpace(settingJson))
            {
                return Json(new OperateResult { HasError = true, Message = "参数丢失,请重新执行此操作" });
            }
            var settingList = JsonConvert.DeserializeObject<List<HgColumnSetting>>(settingJson);

            var result = ColumnBiz.SaveColumnSetting(settingList);

            return Json(result);
        }
        #endregion
        #region 字段选项
        [HttpGet]
        public ActionResult Option()
        {
            var tableList = ColumnBiz.GetColumnOptionTableList();
            List<SelectListItem> columnList = new List<SelectListItem>();
            var resultList = new List<HgColumnOption>();
            if (tableList.Count > 0)
            {
                // Columns come from the first table only. resultList stays empty when there is no
                // table or no column.
                columnList = ColumnBiz.GetColumnOptionColumnList(tableList.First().Value);

                if (columnList.Count > 0)
                {
                    var tableName = tableList.First().Value;
                    var columnName = columnList.First().Value;
                    Expression<Func<HgColumnOption, bool>> search = PredicateExtensions.True<HgColumnOption>();
                    // Only options flagged AllowEdit are listed for editing.
                    search = search.And(u => u.TableName.ToLower() == tableName.ToLower()).And(u => u.ColumnName.ToLower() == columnName.ToLower()).And(u => u.AllowEdit == true);

                    resultList = ColumnBiz.GetColumnOptionView(search);
                }

            }
            ViewBag.TableList = tableList;
            ViewBag.TableColumnList = columnList;

            return View(resultList);
        }
        [UserRight(CheckRight = true, ReplaceAction = "Option")]
        [HttpPost]
        public JsonResult SearchOption()
        {
            var result = new OperateResult();

            try
            {
                var tableName = GetRequestFormValue("tableName");
                var columnName = GetRequestFormValue("columnName");

                List<SelectListItem> columnList;
                // An empty column name means the table selection changed. The first column of the
                // new table is used, and the column list is returned in ColumnList so the client
                // can rebuild its dropdown. If the table has no columns, First throws and the
                // catch turns that into an error result.
                if (string.IsNullOrEmpty(columnName))
                {
                    columnList = ColumnBiz.GetColumnOptionColumnList(tableName);
                    columnName = columnList.First().Value;
                    result.PutValue("ColumnList", ColumnBiz.GetColumnOptionColumnList(tableName));
                }
                Expression<Func<HgColumnOption, bool>> search = PredicateExtensions.True<HgColumnOption>();
                search = search.And(u => u.TableName.ToLower() == tableName.ToLower()).And(u => u.ColumnName.ToLower() == columnName.ToLower()).And(u => u.AllowEdit == true);
                var resultList = ColumnBiz.GetColumnOptionView(search);
                // The partial is rendered to an HTML string on the server and sent back inside
                // ResultObject.
                result.ResultObject = RenderPartialViewToString("_optionSearchPost", resultList);
            }
            catch (Exception ex)
            {
                // Any exception becomes an error OperateResult, so the client still receives JSON.
                result = ex.ToOperateResult();
            }

            return Json(result);
        }


        [UserRight(CheckRight = true, ReplaceAction = "Option")]
        [HttpPost]
        public JsonResult SaveOption()
        {
            OperateResult result = new OperateResult();
            var settingJson = GetRequestFormValue("optionList");
            var tableName = GetRequestFormValue("tableName");
            var columnName = GetRequestFormValue("columnName");
            // Only tableName and columnName are checked here; optionList is deserialized as given.
            if (string.IsNullOrWhiteSpace(tableName) || string.IsNullOrWhiteSpace(columnName))
            {
                return Json(new OperateResult { HasError = true, Message = "参数丢失,请重新执行此操作" });
            }
            var settingList = JsonConvert.DeserializeObject<List<HgColumnOption>>(settingJson);

            // Counts how many entries share each entry's OptionValue. For values "1","2","1", the
            // count at i=0 is 2, so the message names "1" and the loop stops at the first
            // duplicate.
            for (int i = 0; i < settingList.Count; i++)
            {
                var findCnt = settingList.Where(s => s.OptionValue == settingList[i].OptionValue).Count();
                if (findCnt > 1)
                {
                    result.HasError = true;
                    result.Message = "选项值［" + settingList[i].OptionValue + "］已存在！";
                    break;
                }
            }
            // Saving happens only when no duplicate value was found.
            if (!result.HasError)
                result = ColumnBiz.SaveColumnOption(tableName, columnName, settingList);

            return Json(result);
        }
        #endregion
        #region 字段转换
        [HttpGet]
        public ActionResult Code()
        {


            // No filter applies here; every code row is loaded into the view.
            var resultList = ColumnBiz.GetColumnCodeView();
            return View(resultList);
        }
        [UserRight(CheckRight = true, ReplaceAction = "Code")]
        [HttpPost]
        public JsonResult SaveCode()
        {
            var settingJson = GetRequestFormValue("settingList");
            if (string.IsNullOrWhiteSpace(settingJson))
            {
                return Json(new OperateResult { HasError = true, Message = "参数丢失,请重新执行此操作" });
            }
            // The deserialized list is passed unchanged to SaveColumnCode, whose OperateResult
            // goes back as JSON.
            var settingList = JsonConvert.DeserializeObject<List<HgColumnCode>>(settingJson);

            var result = ColumnBiz.SaveColumnCode(settingList);
            return Json(result);
        }
        #endregion
    }
}
