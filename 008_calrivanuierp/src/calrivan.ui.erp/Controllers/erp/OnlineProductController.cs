/*
 * Lists online product records one page at a time, links them to local ErpProduct records, and
 * converts them into local products. Every list action builds SQLQuery filters from posted form
 * fields, has OnlineProductBiz fetch the page, and loads spec rows for only that page's product
 * ids. Ajax requests get a partial view and other requests get the full view. The JSON actions
 * wrap their work in an OperateResult, and any exception is turned into an error result through
 * ToOperateResult rather than thrown back to MVC. AutoMatch reuses the filters of the matching
 * list when no explicit ids are posted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using calrivan.model.framework;
using calrivan.control;
using calrivan.entity.erp;
using calrivan.tools;
using calrivan.entity.framework;
using Newtonsoft.Json.Linq;
using calrivan.model.erp;
namespace calrivan.ui.erp.Controllers.erp
{
    public class OnlineProductController : BaseController
    {
        /// <summary>
        /// A GET shows the unfiltered first view together with the dropdown data. A POST, usually
        /// the Ajax search form, applies the filters built by GetSQLQueryList.
        /// </summary>
        public ActionResult Index(int pageIndex = 1, int pageSize = 10)
        {

            // On GET the list stays null, so the paging call gets no conditions at all.
            List<SQLQuery> list = null;

            if (Request.HttpMethod == "POST")
            {
                list = GetSQLQueryList();
            }
            else
            {
                // Only the non-POST path fills the account and source dropdowns, so a POSTed
                // search renders without them in ViewBag.
                ViewBag.UserFromList = OrderBiz.GetAPIUserListByType();
                ViewBag.AccountList = ApiUserBiz.GetCurrentApiUserList(UserState);
            }
            PagedList<OnlineProductViewEntity> pList = OnlineProductBiz.GetOnlineProductViewByPaging(list, pageIndex, pageSize);
            // The ids come from the current page only, so the spec lookup covers at most pageSize
            // products rather than the whole result set.
            int[] productIds = pList.Select(a => a.OnlineProductId).ToArray();
            ViewBag.ProductSpecList = OnlineProductBiz.GetOnlineProductSpecByProductIds(productIds);
            if (Request.IsAjaxRequest())
                return PartialView("_indexSearchPost", pList);

            return View(pList);
        }

        public JsonResult ReflashProducts()
        {
            OperateResult result = new OperateResult();
            try
            {
                // The ids arrive as a comma-separated string. For example ",3,7," is trimmed to
                // "3,7" and parsed to [3, 7].
                string strProducts = GetRequestFormValue("onlineProductIds");
                if (string.IsNullOrEmpty(strProducts))
                {
                    result.HasError = true;
                    result.Message = "参数【onlineProductIds】丢失";
                    return Json(result);
                }
                // An empty segment, as in "3,,7", or a non-numeric one makes Convert.ToInt32
                // throw, and the catch below returns that as an error result.
                int[] onlineProductIds = strProducts.Trim(',').Split(',').Select(s => Convert.ToInt32(s)).ToArray();
                result = SyncProductBiz.ReflashProducts(onlineProductIds);
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return Json(result);
        }
        /// <summary>
        /// 测试用户帐号配置
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight=false)]
        public JsonResult TestSync()
        {
            OperateResult result = new OperateResult();
            try
            {
                // The productId field is read here but plays no part in the outcome. Only the
                // existence of the ErpApiUser row decides it.
                string userId = GetRequestFormValue("userId");
                string proId = GetRequestFormValue("productId");
                using (EntityErpContainer erp = new EntityErpContainer())
                {
                    var entity = erp.ErpApiUser.FirstOrDefault(u => u.UserId == userId);
                    // When the account exists, the default OperateResult created above is returned
                    // as-is.
                    if (null == entity)
                    {
                        result.HasError = true;
                        result.Message = "未发现指定的用户帐号";
                        return Json(result);
                    }
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return Json(result);
        }
        /// <summary>
        /// Turns the search form into SQL conditions in three independent parts: keyword, API
        /// account, and source type. Each condition's text uses {n} placeholders that are filled
        /// from the arguments passed alongside it.
        /// </summary>
        private List<SQLQuery> GetSQLQueryList()
        {
            List<SQLQuery> list = new List<SQLQuery>();
            string chooseName = GetRequestFormValue("hidChoose");
            string keyValue = GetRequestFormValue("txtSearchKey");

            // The keyword applies only when both the field selector and the keyword are present.
            // An unknown selector value adds no condition.
            if (!string.IsNullOrEmpty(chooseName) && !string.IsNullOrEmpty(keyValue))
            {
                if ("proRelationId" == chooseName)
                {
                    list.Add(new SQLQuery("(ErpOnlineProduct.RelationId LIKE '%{0}%')", keyValue));
                }
                else if ("proName" == chooseName)
                {
                    list.Add(new SQLQuery("(ErpOnlineProduct.ProductName LIKE '%{0}%')", keyValue));
                }
                else if ("proSuk" == chooseName)
                {
                    // "proSuk" matches either the product's ParentSKU or the SKU of any of its
                    // spec rows through the subquery. The same keyword fills both {0} slots.
                    list.Add(new SQLQuery("(ErpOnlineProduct.ParentSKU LIKE '%{0}%' OR ErpOnlineProduct.OnlineProductId IN(SELECT OnlineProductId FROM ErpOnlineProductSpec WHERE SKU LIKE'%{0}%'))", keyValue));
                }
            }

            string strItems = GetRequestFormValue("hidApiAccountItems");
            if (!string.IsNullOrEmpty(strItems))
            {
                // The selected accounts are posted as a comma-separated list of UserHashCode
                // values.
                string[] items = strItems.Trim(',').Split(',');
                // Non-admins keep only the hash codes of accounts returned for their own
                // UserState. Admins may filter on any hash code they post.
                if (!UserState.User.IsAdmin)
                {
                    var ownedCodes = ApiUserBiz.GetCurrentApiUserList(UserState).Select(a => a.UserHashCode.ToString()).ToList();
                    items = items.Select(s => s.Trim()).Where(s => ownedCodes.Contains(s)).ToArray();
                    // If none of the posted codes belongs to the user, the filter falls back to
                    // '0' instead of being dropped. This keeps the IN list non-empty and prevents
                    // the search from widening to every account.
                    if (items.Length == 0)
                        items = new string[] { "0" };
                }
                // Builds one quoted placeholder per item. For example, three codes give
                // "'{0}','{1}','{2}'", producing "UserHashCode in ('{0}','{1}','{2}')" with the
                // items as arguments.
                string[] items2 = items.Select((s, i) => "'{" + i + "}'").ToArray<string>();

                list.Add(new SQLQuery("ErpApiUser.UserHashCode in (" + string.Join(",", items2) + ")", items));
            }
            else
            {
                // With no account selected, admins get no account condition at all. Non-admins are
                // limited to all of their own accounts, or to '0' when they have none.
                if (!UserState.User.IsAdmin)
                {
                    var acList = ApiUserBiz.GetCurrentApiUserList(UserState);
                    if (acList.Count > 0)
                    {
                        string[] items = acList.Select(a => a.UserHashCode.ToString()).ToArray();
                        string[] items2 = items.Select((s, i) => "'{" + i + "}'").ToArray<string>();
                        list.Add(new SQLQuery("ErpApiUser.UserHashCode in (" + string.Join(",", items2) + ")", items));
                    }
                    else
                    {
                        list.Add(new SQLQuery("ErpApiUser.UserHashCode ='0'", null));
                    }
                }
            }

            string forms = GetRequestFormValue("hidUserForms");
            if (!string.IsNullOrEmpty(forms))
            {
                // A value of "0" means every source type, so no RelationType condition is added.
                if (forms != "0")
                {
                    list.Add(new SQLQuery("ErpOnlineProduct.RelationType='{0}'", forms));
                }
            }

            return list;
        }

        /// <summary>
        /// 显示匹配产品列表
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public ActionResult ViewMatch(int pageIndex = 1, int pageSize = 10)
        {

            List<SQLQuery> list = null;

            if (Request.HttpMethod == "POST")
            {
                list = GetMatchSQLQueryList();
            }
            else
            {
                ViewBag.UserFromList = OrderBiz.GetAPIUserListByType();
                ViewBag.AccountList = ApiUserBiz.GetCurrentApiUserList(UserState);
            }
            PagedList<OnlineProductViewEntity> pList = OnlineProductBiz.GetOnlineProductMatchViewByPaging(list, pageIndex, pageSize);
            int[] productIds = pList.Select(a => a.OnlineProductId).ToArray();
            ViewBag.ProductSpecList = OnlineProductBiz.GetOnlineProductSpecByProductIds(productIds);
            if (Request.IsAjaxRequest())
                return PartialView("_indexMatchSearchPost", pList);

            return View(pList);
        }

        /// <summary>
        /// Mirrors GetSQLQueryList. The one difference is that posted account codes are always
        /// passed through ApiUserBiz.FilterOwnedHashCodes, whatever the user's admin flag.
        /// AutoMatch also calls this method, so the form fields select which products get matched.
        /// </summary>
        private List<SQLQuery> GetMatchSQLQueryList()
        {
            List<SQLQuery> list = new List<SQLQuery>();
            string chooseName = GetRequestFormValue("hidChoose");
            string keyValue = GetRequestFormValue("txtSearchKey");

            if (!string.IsNullOrEmpty(chooseName) && !string.IsNullOrEmpty(keyValue))
            {
                if ("proRelationId" == chooseName)
                {
                    list.Add(new SQLQuery("(ErpOnlineProduct.RelationId LIKE '%{0}%')", keyValue));
                }
                else if ("proName" == chooseName)
                {
                    list.Add(new SQLQuery("(ErpOnlineProduct.ProductName LIKE '%{0}%')", keyValue));
                }
                else if ("proSuk" == chooseName)
                {
                    list.Add(new SQLQuery("(ErpOnlineProduct.ParentSKU LIKE '%{0}%' OR ErpOnlineProduct.OnlineProductId IN(SELECT OnlineProductId FROM ErpOnlineProductSpec WHERE SKU LIKE'%{0}%'))", keyValue));
                }
            }

            string strItems = GetRequestFormValue("hidApiAccountItems");
            if (!string.IsNullOrEmpty(strItems))
            {
                string[] items = strItems.Trim(',').Split(',');
                // Unlike GetSQLQueryList, this method has no '0' fallback of its own. Whatever
                // FilterOwnedHashCodes returns goes straight into the IN list.
                items = ApiUserBiz.FilterOwnedHashCodes(UserState, items);
                string[] items2 = items.Select((s, i) => "'{" + i + "}'").ToArray<string>();

                list.Add(new SQLQuery("ErpApiUser.UserHashCode in (" + string.Join(",", items2) + ")", items));
            }
            else
            {
                if (!UserState.User.IsAdmin)
                {
                    var acList = ApiUserBiz.GetCurrentApiUserList(UserState);
                    if (acList.Count > 0)
                    {
                        string[] items = acList.Select(a => a.UserHashCode.ToString()).ToArray();
                        string[] items2 = items.Select((s, i) => "'{" + i + "}'").ToArray<string>();
                        list.Add(new SQLQuery("ErpApiUser.UserHashCode in (" + string.Join(",", items2) + ")", items));
                    }
                    else
                    {
                        list.Add(new SQLQuery("ErpApiUser.UserHashCode ='0'", null));
                    }
                }
            }

            string forms = GetRequestFormValue("hidUserForms");
            if (!string.IsNullOrEmpty(forms))
            {
                if (forms != "0")
                {
                    list.Add(new SQLQuery("ErpOnlineProduct.RelationType='{0}'", forms));
                }
            }

            return list;
        }
        /// <summary>
        /// 匹配产品
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet]
        public ActionResult MatchProduct(int? id)
        {
            // A missing, zero or negative id returns 404 without touching the database.
            if (id == null || id < 1) return new HttpNotFoundResult();
            using (EntityErpContainer erp = new EntityErpContainer())
            {
                var productEntity = erp.ErpOnlineProduct.Find(id);
                if (null == productEntity)
                {
                    return new HttpNotFoundResult();
                }
                // Loads the specs of the online product being matched, passed as a one-element id
                // array.
                ViewBag.OnlineProductSpecList = OnlineProductBiz.GetOnlineProductSpecByProductIds(new int[] { productEntity.OnlineProductId });
                // The optional productId query value preselects a local product and its specs. It
                // is used only when it is numeric and the product exists; otherwise the page
                // renders with only the online side.
                string strPid = Request.QueryString["productId"];
                if (!string.IsNullOrWhiteSpace(strPid) && strPid.IsNumber())
                {
                    ErpProduct localProduct = erp.ErpProduct.Find(Int32.Parse(strPid));
                    if (null != localProduct)
                    {
                        ViewBag.LoaclProduct = localProduct;
                        ViewBag.LoaclProductSpecList = erp.ErpProductSpec.Where(s => s.ProductId == localProduct.ProductId).ToList();
                    }
                }
                return View(productEntity);
            }
        }
        /// <summary>
        /// 加载新产品
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [UserRight(CheckRight = true, ReplaceAction = "MatchProduct")]
        public JsonResult LoadMatchProductItem()
        {
            OperateResult result = new OperateResult();
            try
            {
                using (EntityErpContainer erp = new EntityErpContainer())
                {
                    string strPid = GetRequestFormValue("productId");
                    // IsNumber guards the Int32.Parse below, so a non-numeric id returns an error
                    // message rather than an exception.
                    if (string.IsNullOrWhiteSpace(strPid) || !strPid.IsNumber())
                    {
                        result.HasError = true;
                        result.Message = "参数【productId】丢失，请重新进行此操作";
                        return Json(result);
                    }
                    ErpProduct localProduct = erp.ErpProduct.Find(Int32.Parse(strPid));
                    if (null == localProduct)
                    {
                        result.HasError = true;
                        result.Message = "未发现编号为【" + strPid + "】的本地产品信息，请重新进行此操作";
                        return Json(result);
                    }
                    // The specs are placed in ViewBag before RenderPartialViewToString so the
                    // rendered partial can read them alongside the product model.
                    ViewBag.LoaclProductSpecList = erp.ErpProductSpec.Where(s => s.ProductId == localProduct.ProductId).ToList();
                    // The client receives ready-made HTML for the local product in ResultObject,
                    // not the entity data.
                    result.ResultObject = RenderPartialViewToString("_matchProductItem", localProduct);
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return Json(result);
        }
        /// <summary>
        /// 保存匹配关系
        /// </summary>
        /// <returns></returns>
        [ValidateAntiForgeryToken]
        [HttpPost]
        [UserRight(CheckRight = true, ReplaceAction = "MatchProduct")]
        public JsonResult SaveMatch()
        {
            OperateResult result = new OperateResult();
            try
            {
                string jsonValue = GetRequestFormValue("strProductRelation");
                // Both flags default to true when their fields are missing or blank.
                // Convert.ToBoolean accepts "true" or "false" in any letter case, and any other
                // text throws and is reported through the catch.
                bool isAllMatch = true;
                if (!string.IsNullOrWhiteSpace(GetRequestFormValue("isAllMatch")))
                    isAllMatch = Convert.ToBoolean(GetRequestFormValue("isAllMatch"));

                // The posted field SaveSKURelation feeds the saveOnlineProduct argument.
                bool saveOnlineProduct = true;
                if (!string.IsNullOrWhiteSpace(GetRequestFormValue("SaveSKURelation")))
                    saveOnlineProduct = Convert.ToBoolean(GetRequestFormValue("SaveSKURelation"));

                // The flags are read before this check, but nothing is saved unless the relation
                // JSON is present.
                if (string.IsNullOrWhiteSpace(jsonValue))
                {
                    result.HasError = true;
                    result.Message = "参数丢失，请重新进行此操作";
                    return Json(result);
                }
                // Parsing the JSON and deciding what to save are left entirely to
                // SaveOnlineProductMatch, and its result is returned unchanged.
                result = OnlineProductBiz.SaveOnlineProductMatch(jsonValue, isAllMatch, saveOnlineProduct);
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return Json(result);
        }
        /// <summary>
        /// 自动匹配
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [UserRight(CheckRight = true, ReplaceAction = "MatchProduct")]
        public JsonResult AutoMatch()
        {
            OperateResult result = new OperateResult();
            try
            {
                int[] onlineProductIds = null;
                string strIds = GetRequestFormValue("onlineProductIds");
                if (!string.IsNullOrEmpty(strIds))
                {
                    // Each segment is trimmed before int.Parse, so " 4, 9" gives [4, 9]. An empty
                    // segment still throws and ends up in the catch.
                    onlineProductIds = strIds.Trim(',').Split(',').Select(str => int.Parse(str.Trim())).ToArray();
                }
                else
                {
                    // With no explicit ids, every online product matching the current match-list
                    // form filters is auto-matched, not just the visible page.
                    onlineProductIds = OnlineProductBiz.GetOnlineProductMatchIdList(GetMatchSQLQueryList());
                }
                result = SyncProductBiz.MatchLocalProduct(onlineProductIds);
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return Json(result);
        }
        /// <summary>
        /// 自动转入本地
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult TransfToLocal()
        {
            List<OnlineProductViewEntity> list = null;
            string strIds = Request.QueryString["onlineProductIds"];
            ViewBag.CatalogList = CatalogBiz.FillCatalogToSelectList("product");

            // Without ids the view gets an empty list, but the catalog dropdown is still filled.
            if (string.IsNullOrEmpty(strIds))
            {
                list = new List<OnlineProductViewEntity>();
            }
            else
            {
                List<SQLQuery> sList = new List<SQLQuery>();
                string[] items = strIds.Trim(',').Split(',');
                // These placeholders are unquoted, unlike the hash-code ones. For example "5,8"
                // gives "OnlineProductId in ({0},{1})" with ["5","8"] as arguments.
                string[] items2 = items.Select((s, i) => "{" + i + "}").ToArray<string>();
                sList.Add(new SQLQuery("ErpOnlineProduct.OnlineProductId in (" + string.Join(",", items2) + ")", items));
                list = OnlineProductBiz.GetOnlineProductViewList(sList);
            }

            return View(list);
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        [UserRight(CheckRight = true, ReplaceAction = "TransfToLocal")]
        public JsonResult TransfOnlineProduct()
        {
            OperateResult result = new OperateResult();
            try
            {
                // Expects a JSON array of objects, each carrying an itemId and a catalogId.
                string jsonValue = GetRequestFormValue("onlineProducts");
                if (string.IsNullOrWhiteSpace(jsonValue))
                {
                    result.HasError = true;
                    result.Message = "参数丢失，请重新进行此操作";
                    return Json(result);
                }
                var items = JArray.Parse(jsonValue);
                OperateResult itemResult = null;
                // Collects the distinct RelationType values of successful conversions, so order
                // matching runs once per value rather than once per product.
                var accountDic = new Dictionary<string, string>();
                for (int i = 0; i < items.Count; i++)
                {
                    var json = items[i] as JObject;
                    string id = json.GetStringValue("itemId");
                    int result_int = 0;
                    // An itemId that doesn't parse becomes 0 and continues to the conversion call.
                    // Only negative values are rejected here, so "abc" goes on as 0 while "-3"
                    // gets an error entry.
                    result_int = int.TryParse(id, out result_int) ? result_int : 0;
                    if (result_int < 0)
                    {
                        // Per-item outcomes are stored in the shared result under the item's id
                        // string, and the loop continues. One bad item never stops the others.
                        result.PutValue(id, new AjaxResult<bool, string>(true, "错误的ID值【" + id + "】"));
                        continue;
                    }
                    int catalogId = json.GetIntValue("catalogId");
                    // Each item is converted on its own with its own catalogId. A failure is
                    // recorded against its id, and no account is collected from it.
                    itemResult = OnlineProductBiz.ConvertOnlineProductToLocal(result_int, catalogId, UserState);
                    if (itemResult.HasError)
                    {
                        result.PutValue(id, new AjaxResult<bool, string>(true, itemResult.Message));
                        continue;
                    }

                    result.PutValue(id, itemResult.ResultObject);

                    // The RelationType of the converted product is read from the item's result.
                    // Empty values are not collected.
                    string relationType = itemResult.GetStringValue("RelationType");
                    if (!string.IsNullOrEmpty(relationType))
                    {
                        if (!accountDic.ContainsKey(relationType))
                            accountDic.Add(relationType, relationType);
                    }
                }
                //搜索订单并进行补发
                foreach (string accountId in accountDic.Keys)
                {
                    // Runs only after every item has been processed, once for each distinct
                    // RelationType.
                    SyncOrderBiz.MatchOrderAndProduct(accountId);
                }
            }
            catch (Exception ex)
            {
                // An exception anywhere, such as invalid JSON in JArray.Parse, replaces the whole
                // result, and the per-item entries added so far are lost.
                result = ex.ToOperateResult();
            }
            return Json(result);
        }

    }
}
