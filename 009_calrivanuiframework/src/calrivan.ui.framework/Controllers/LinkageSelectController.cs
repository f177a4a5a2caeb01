/*
 * Handles a cascading-select search: it takes the level that was just filled plus a search value
 * and returns, as JSON, the options for the next level down together with that level's number. Any
 * failure, including a malformed level id, comes back as an error result instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.Mvc;
using calrivan.entity.framework;
using calrivan.model.framework;
using calrivan.tools;

namespace calrivan.ui.framework
{
    /// <summary>
    /// 联动选择（带搜索）
    /// </summary>
    public class LinkageSelectController : Controller
    {
        /// <summary>
        /// 搜索填充-下级
        /// </summary>
        /// <param name="fillLevelId">传值最后一级</param>
        /// <param name="value"></param>
        /// <param name="ValueIsID"></param>
        /// <returns></returns>
        [HttpPost]
        public JsonResult SearchSelectList(string fillLevelId, string value, bool ValueIsID)
        {
            OperateResult result = new OperateResult();
            try
            {
                // Only the last character is read as the level, so "level3" gives 3 and a target
                // level of 4; "level12" would read as 2, and a non-digit ending throws and is
                // reported through the catch.
                int nowFillLevel = int.Parse(fillLevelId.Substring(fillLevelId.Length - 1));
                int toFillLevel = nowFillLevel + 1;
                List<System.Web.Mvc.SelectListItem> resultList = LinkageSelectBiz.SearchThisSelectChildByValue(value, ValueIsID, toFillLevel);
                result.PutValue("ColumnList", resultList);
                result.PutValue("ToFillLevelNum", toFillLevel.ToString());
            }
            catch (Exception e)
            {
                result = e.ToOperateResult();
            }
            return Json(result);
        }

    }
}
