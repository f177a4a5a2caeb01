/*
 * Serves the enterprise management pages and their Ajax calls, mostly by handing form input to
 * EnterpriseBiz and returning either views or JSON-wrapped OperateResult values. Enterprise
 * editing runs as a wizard whose order the code enforces: the POST to Edit saves the basic data
 * and answers with the rendered app-selection part, SetEnterpriseApp saves the chosen apps and
 * answers with the create-data part, and CreateData finishes. WizardStep lets the client reopen
 * any of those three steps for an existing enterprise. List pages and SendEmail turn posted search
 * fields into SQLQuery text fragments with single quotes doubled. Rental records and the list of
 * enterprises nearing expiry are handled by their own actions.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Collections.Generic;
using calrivan.control;
using calrivan.tools;
using calrivan.entity.manage;
using calrivan.model.framework;
using calrivan.model.manage;
using calrivan.entity.framework;
using Newtonsoft.Json;

namespace calrivan.ui.manage.Controllers.manage
{
    /// <summary>
    /// 企业信息控制器
    /// </summary>
    public class EnterpriseController : BaseController
    {
        #region 首页,Index

        /// <summary>
        /// 首页
        /// </summary>
        public ActionResult Index(int pageIndex = 1, int pageSize = 10)
        {
            // A null filter list on GET lists enterprises unfiltered; only a POST reads the search
            // form into conditions.
            List<SQLQuery> sqlQueryList = null;
            if (Request.HttpMethod == "POST")
            {
                sqlQueryList = GetSQLQueryList();
            }

            PagedList<EnterpriseViewEntity> pagedList = EnterpriseBiz.GetEnterpriseViewByPaging(sqlQueryList, pageIndex, pageSize);

            // Ajax searches and page changes receive only the results partial, while a normal
            // request gets the full page.
            if (Request.IsAjaxRequest())
                return PartialView("_indexSearchPost", pagedList);

            return View(pagedList);
        }

        #endregion

        /// <summary>
        /// 编辑:编辑企业信息
        /// </summary>
        [HttpGet]
        public ActionResult Edit(int? id)
        {
            // A missing id or 0 opens the form for a new enterprise in the default state rather
            // than loading a record.
            if (!id.HasValue || id == 0)
            {
                return View(new MngEnterprise() { EnterpriseState = EnumEnterpriseState.缺省状态 });
            }

            using (EntityManageContainer context = new EntityManageContainer())
            {
                // SingleOrDefault returns null when nothing matches, which becomes a 404; it
                // throws if more than one row has the id.
                MngEnterprise enterprise = context.MngEnterprise.SingleOrDefault(s => s.EnterpriseId == id);
                if (enterprise == null)
                {
                    return HttpNotFound();
                }

                return View(enterprise);
            }
        }

        /// <summary>
        /// 编辑:编辑企业信息
        /// </summary>
        [HttpPost]
        public JsonResult Edit(MngEnterprise enterprise)
        {
            // If the save fails, its result goes straight back and the wizard does not advance.
            OperateResult operateResult = EnterpriseBiz.SaveEnterpriseObject(enterprise, this.UserState);
            if (operateResult.HasError)
                return Json(operateResult);

            // On success, the save result is replaced by the rendered app-selection step, so the
            // client receives the next step's HTML. That step looks up app codes by the
            // EnterpriseId on the posted object.
            operateResult = ShowSelectAppPart(enterprise);
            return Json(operateResult);
        }

        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public JsonResult WizardStep(int? id)
        {
            OperateResult operateResult = new OperateResult();

            // The step name comes from the posted form, and the enterprise id comes from the route
            // or query. Both are required, and id 0 counts as missing.
            string wizardId = GetRequestFormValue("wizardId");
            if (!id.HasValue || id == 0 || String.IsNullOrWhiteSpace(wizardId))
            {
                operateResult.HasError = true;
                operateResult.Message = "操作失败,参数丢失, 请重新进行此操作";
                return Json(operateResult);
            }

            using (EntityManageContainer enetity = new EntityManageContainer())
            {
                MngEnterprise enterprise = enetity.MngEnterprise.SingleOrDefault(s => s.EnterpriseId == id);
                if (enterprise == null)
                {
                    operateResult.HasError = true;
                    operateResult.Message = "操作失败,参数丢失, 请重新进行此操作";
                    return Json(operateResult);
                }

                // The step name is lowercased before comparison, so "Basic" and "BASIC" both
                // match; any other name gets the same error message as a missing parameter.
                if (wizardId.ToLower() == "basic")
                {
                    operateResult = ShowBasicPart(enterprise);
                }
                else if (wizardId.ToLower() == "selectapp")
                {
                    operateResult = ShowSelectAppPart(enterprise);
                }
                else if (wizardId.ToLower() == "createdata")
                {
                    operateResult = ShowCreateDataPart(enterprise);
                }
                else
                {
                    operateResult.HasError = true;
                    operateResult.Message = "操作失败,参数丢失, 请重新进行此操作";
                    return Json(operateResult);
                }
            }

            return Json(operateResult);
        }

        public JsonResult SetEnterpriseApp()
        {
            OperateResult operateResult = new OperateResult();

            // The form key is read exactly as spelled here, so the client must post it under this
            // name. TryParse rejects missing or non-numeric text, but "0" passes.
            string enterpirseIdString = GetRequestFormValue("enterpirseId");
            int enterpirseId = 0;
            if (!int.TryParse(enterpirseIdString, out enterpirseId))
            {
                operateResult.HasError = true;
                operateResult.Message = "操作失败,参数丢失, 请重新进行此操作";
                return Json(operateResult);
            }

            string appCodes = GetRequestFormValue("appCodes");

            // appCodes is forwarded as the raw posted string, and its format is left to
            // SaveEnterpriseApp.
            operateResult = EnterpriseBiz.SaveEnterpriseApp(enterpirseId, appCodes, this.UserState);
            if (operateResult.HasError)
                return Json(operateResult);

            // The enterprise is reloaded after saving so the create-data step renders stored
            // values rather than the posted form.
            MngEnterprise enterprise = EnterpriseBiz.GetEnterprise(enterpirseId);
            operateResult = ShowCreateDataPart(enterprise);
            return Json(operateResult);
        }

        [UserRight(CheckRight = true, ReplaceAction = "SetEnterpriseApp")]
        public JsonResult SelectEdition(int? id)
        {
            OperateResult operateResult = new OperateResult();

            // Rejects a missing id, 0 and negatives.
            if (!id.HasValue || id < 1)
            {
                operateResult.HasError = true;
                operateResult.Message = "操作失败,参数丢失, 请重新进行此操作";
                return Json(operateResult);
            }

            try
            {
                using (EntityManageContainer entity = new EntityManageContainer())
                {
                    // ToArray runs the query before the context is disposed, so the JSON holds a
                    // plain array of app codes. It is empty when the edition has no apps or does
                    // not exist.
                    operateResult.ResultObject = entity.MngEditionApp
                        .Where(editionApp => editionApp.EditionId == id)
                        .Select(editionApp => editionApp.AppCode).ToArray();

                    return Json(operateResult);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including database errors, is turned into an error result instead
                // of propagating to the client as a server error.
                operateResult = ex.ToOperateResult();
            }

            return Json(operateResult);
        }

        public JsonResult CreateData(MngEnterprise enterprise)
        {
            // Only the id and the three database names are taken from the bound enterprise; other
            // posted fields are ignored here.
            OperateResult operateResult = EnterpriseBiz.CreateEnterpriseDatabase(
                enterprise.EnterpriseId,
                enterprise.DatabaseName,
                enterprise.DatafileName,
                enterprise.LogfileName,
                this.UserState);

            return Json(operateResult);
        }

        /// <summary>
        /// 删除企业,企业即使被删除,其数据库因其原因失败,依旧保留在数据库管理器中
        /// </summary>
        public JsonResult Delete(int enterpriseId)
        {
            OperateResult operateResult = EnterpriseBiz.DeleteEnterpriseObject(enterpriseId, this.UserState);
            return Json(operateResult);
        }

        public JsonResult SendEmail()
        {
            string enterpriseListJson = GetRequestFormValue("enterpriseList");
            List<EnterpriseViewEntity> enterpriseList = new List<EnterpriseViewEntity>();

            // With no posted list, recipients come from the same search filters as Index, or from
            // all enterprises when the request is not a POST. Otherwise the posted JSON entries
            // are resolved through GetEnterpriseListByCode.
            if (String.IsNullOrEmpty(enterpriseListJson))
            {
                List<SQLQuery> sqlQueryList = null;
                if (Request.HttpMethod == "POST")
                {
                    sqlQueryList = GetSQLQueryList();
                }

                enterpriseList = EnterpriseBiz.GetEnterpriseList(sqlQueryList);
            }
            else
            {
                // Malformed JSON makes DeserializeObject throw, and this action does not catch it.
                enterpriseList = JsonConvert.DeserializeObject<List<EnterpriseViewEntity>>(enterpriseListJson);
                enterpriseList = EnterpriseBiz.GetEnterpriseListByCode(enterpriseList);
            }

            OperateResult operateResult = EnterpriseBiz.SendNotify(enterpriseList);
            return Json(operateResult);
        }

        #region 应用续租,Rental

        /// <summary>
        ///  应用续租
        /// </summary>
        public ActionResult Rental(int? id)
        {
            // A missing id or 0 gives 404, because rentals are always shown for a specific
            // enterprise.
            if (!id.HasValue || id == 0)
            {
                return HttpNotFound();
            }

            MngEnterprise enterprise = EnterpriseBiz.GetEnterprise(id.Value);
            if (enterprise == null)
                return HttpNotFound();

            ViewBag.EnterpriseModel = enterprise;

            List<EnterpirseRentalViewEntity> enterpirseRentalViewEntity = EnterpriseBiz.GetEnterpirseRentalView(id.Value);

            // When the posted field "reload" is exactly "true", only the rental table partial is
            // returned, with the same data as the full page.
            if (GetRequestFormValue("reload") == "true")
                return PartialView("_rentalSearchPost", enterpirseRentalViewEntity);

            return View(enterpirseRentalViewEntity);
        }

        /// <summary>
        /// 编辑:编辑续租信息
        /// </summary>
        [HttpGet]
        public ActionResult RentalEdit(int? id)
        {
            // Here id is the rental id and the owning enterprise comes from the query string. An
            // unparsable or unknown enterprise gives 404 before any rental lookup.
            string enterpriseIdString = Request.QueryString["enterpriseId"];

            int enterpriseId = 0;
            if (!int.TryParse(enterpriseIdString, out enterpriseId))
            {
                return HttpNotFound();
            }

            MngEnterprise enterprise = EnterpriseBiz.GetEnterprise(enterpriseId);
            if (enterprise == null)
                return HttpNotFound();

            ViewBag.EnterpriseModel = enterprise;

            using (EntityManageContainer context = new EntityManageContainer())
            {
                // When id is missing or matches no rental, a new rental tied to this enterprise is
                // shown, so the same view serves both create and edit.
                MngEnterpriseRental enterpriseRental = context.MngEnterpriseRental.SingleOrDefault(s => s.RentalId == id);
                if (enterpriseRental == null)
                {
                    enterpriseRental = new MngEnterpriseRental();
                    enterpriseRental.EnterpriseId = enterprise.EnterpriseId;

                    return View(enterpriseRental);
                }

                return View(enterpriseRental);
            }
        }

        /// <summary>
        /// 编辑:编辑续租信息
        /// </summary>
        [HttpPost]
        public JsonResult RentalEdit(MngEnterpriseRental enterpriseRental)
        {
            // The posted rental is saved the same way whether it is new or existing; the JSON
            // result tells the client whether that succeeded.
            OperateResult operateResult = EnterpriseBiz.SaveEnterpriseRental(enterpriseRental, this.UserState);
            return Json(operateResult);
        }

        /// <summary>
        /// 删除续租记录
        /// </summary>
        public JsonResult RentalDelete(int rentalId)
        {
            OperateResult operateResult = EnterpriseBiz.DeleteEnterpriseRental(rentalId, this.UserState);
            return Json(operateResult);
        }

        /// <summary>
        /// 确认续租记录
        /// </summary>
        public JsonResult RentalConfirm(int rentalId)
        {
            OperateResult operateResult = EnterpriseBiz.ConfirmEnterpriseRental(rentalId, this.UserState);
            return Json(operateResult);
        }

        #endregion

        #region 已过期的企业

        /// <summary>
        ///  已过期的企业
        /// </summary>
        public ActionResult Outdate(int pageIndex = 1, int pageSize = 10)
        {
            // A POST uses the search form, which may omit the date condition entirely.
            List<SQLQuery> sqlQueryList = null;
            if (Request.HttpMethod == "POST")
            {
                sqlQueryList = GetOutdateSQLQueryList();
            }
            else
            {
                // The default GET view lists enterprises whose rental ends before one month from
                // now, which includes those already expired. For example, at 10:00 on March 15 the
                // cutoff is 10:00 on April 15.
                DateTime lastDate = DateTime.Now.AddMonths(1);
                sqlQueryList = new List<SQLQuery>();
                // The date is written as fixed-format text inside a quoted literal, and no user
                // input enters this condition.
                sqlQueryList.Add(new SQLQuery("MngEnterprise.RentalEndTime < '{0}'", lastDate.ToString("yyyy-MM-dd HH:mm:ss")));
            }

            PagedList<EnterpriseViewEntity> pagedList = EnterpriseBiz.GetEnterpriseViewByPaging(sqlQueryList, pageIndex, pageSize);

            if (Request.IsAjaxRequest())
                return PartialView("_outdateSearchPost", pagedList);

            return View(pagedList);
        }

        #endregion

        /// <summary>
        /// 转义 sql 字符串中的单引号
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            // Doubling each quote keeps the value inside its SQL string literal, so O'Neil becomes
            // O''Neil, which SQL reads back as O'Neil. A null value passes through unchanged.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 得到list sql 查询语句
        /// </summary>
        private List<SQLQuery> GetSQLQueryList()
        {
            List<SQLQuery> sqlQueryList = new List<SQLQuery>();

            string searchKey = GetRequestFormValue("txtSearchKey");
            if (!String.IsNullOrEmpty(searchKey))
            {
                // The value is escaped once and then fills both placeholders, so the code and the
                // name are matched against the same text.
                searchKey = EscapeSqlValue(searchKey);
                sqlQueryList.Add(new SQLQuery("(MngEnterprise.EnterpriseCode like '%{0}%' or MngEnterprise.EnterpriseName like '%{1}%')", searchKey, searchKey));
            }

            string catalogIdPath = GetRequestFormValue("txtCatalogIdPath");
            if (!String.IsNullOrEmpty(catalogIdPath))
            {
                // Only a trailing % is added, so rows match when their path starts with the given
                // value.
                sqlQueryList.Add(new SQLQuery("HgCatalog.CatalogIdPath like '{0}%'", EscapeSqlValue(catalogIdPath)));
            }

            string enterpriseStateString = GetRequestFormValue("txtEnterpriseState");
            if (!String.IsNullOrEmpty(enterpriseStateString))
            {
                // Enum.Parse accepts a member name or a numeric string, and throws on anything
                // else, which is not caught here. The value is then inserted as a bare number, so
                // no quoting is needed.
                EnumEnterpriseState enterpriseState = (EnumEnterpriseState)(Enum.Parse(typeof(EnumEnterpriseState), enterpriseStateString));
                sqlQueryList.Add(new SQLQuery("MngEnterprise.EnterpriseState = {0}", ((short)enterpriseState).ToString()));
            }

            string email = GetRequestFormValue("txtEmail");
            if (!String.IsNullOrEmpty(email))
            {
                sqlQueryList.Add(new SQLQuery("MngEnterprise.Email like '%{0}%'", EscapeSqlValue(email)));
            }

            string contact = GetRequestFormValue("txtContact");
            if (!String.IsNullOrEmpty(contact))
            {
                sqlQueryList.Add(new SQLQuery("MngEnterprise.Contact like '%{0}%'", EscapeSqlValue(contact)));
            }

            string mobileOrPhone = GetRequestFormValue("txtMobileOrPhone");
            if (!String.IsNullOrEmpty(mobileOrPhone))
            {
                mobileOrPhone = EscapeSqlValue(mobileOrPhone);
                sqlQueryList.Add(new SQLQuery("(MngEnterprise.Mobile like '%{0}%' or MngEnterprise.Telphone like '%{1}%')", mobileOrPhone, mobileOrPhone));
            }

            return sqlQueryList;
        }

        /// <summary>
        /// Builds the same filters as GetSQLQueryList except the state filter, and adds an optional
        /// rental-end cutoff.
        /// </summary>
        private List<SQLQuery> GetOutdateSQLQueryList()
        {
            List<SQLQuery> sqlQueryList = new List<SQLQuery>();

            string searchKey = GetRequestFormValue("txtSearchKey");
            if (!String.IsNullOrEmpty(searchKey))
            {
                searchKey = EscapeSqlValue(searchKey);
                sqlQueryList.Add(new SQLQuery("(MngEnterprise.EnterpriseCode like '%{0}%' or MngEnterprise.EnterpriseName like '%{1}%')", searchKey, searchKey));
            }

            string catalogIdPath = GetRequestFormValue("txtCatalogIdPath");
            if (!String.IsNullOrEmpty(catalogIdPath))
            {
                sqlQueryList.Add(new SQLQuery("HgCatalog.CatalogIdPath like '{0}%'", EscapeSqlValue(catalogIdPath)));
            }

            string email = GetRequestFormValue("txtEmail");
            if (!String.IsNullOrEmpty(email))
            {
                sqlQueryList.Add(new SQLQuery("MngEnterprise.Email like '%{0}%'", EscapeSqlValue(email)));
            }

            string contact = GetRequestFormValue("txtContact");
            if (!String.IsNullOrEmpty(contact))
            {
                sqlQueryList.Add(new SQLQuery("MngEnterprise.Contact like '%{0}%'", EscapeSqlValue(contact)));
            }

            string mobileOrPhone = GetRequestFormValue("txtMobileOrPhone");
            if (!String.IsNullOrEmpty(mobileOrPhone))
            {
                mobileOrPhone = EscapeSqlValue(mobileOrPhone);
                sqlQueryList.Add(new SQLQuery("(MngEnterprise.Mobile like '%{0}%' or MngEnterprise.Telphone like '%{1}%')", mobileOrPhone, mobileOrPhone));
            }

            // "3m", "1m" and "1w" set the cutoff 3 months, 1 month or 7 days ahead, and "out" uses
            // now, meaning already expired. Any other non-empty value keeps the one-month default.
            // An empty value adds no date condition at all, unlike the GET default in Outdate.
            string outdate = GetRequestFormValue("txtOutdate");
            if (!String.IsNullOrEmpty(outdate))
            {
                DateTime lastDate = DateTime.Now.AddMonths(1);
                if (outdate == "3m")
                {
                    lastDate = DateTime.Now.AddMonths(3);
                }
                else if (outdate == "1m")
                {
                    lastDate = DateTime.Now.AddMonths(1);
                }
                else if (outdate == "1w")
                {
                    lastDate = DateTime.Now.AddDays(7);
                }
                else if (outdate == "out")
                {
                    lastDate = DateTime.Now;
                }

                // The condition is strictly less than, so an enterprise whose end time equals the
                // cutoff to the second is excluded.
                sqlQueryList.Add(new SQLQuery("MngEnterprise.RentalEndTime < '{0}'", lastDate.ToString("yyyy-MM-dd HH:mm:ss")));
            }

            return sqlQueryList;
        }

        private OperateResult ShowSelectAppPart(MngEnterprise enterprise)
        {
            OperateResult operateResult = new OperateResult();
            try
            {
                using (EntityManageContainer context = new EntityManageContainer())
                {
                    // All apps, in OrderNo order, form the view model. The enterprise's current
                    // app codes are passed separately so the view can tell which are already
                    // chosen.
                    List<MngApp> appList = context.MngApp.OrderBy(a => a.OrderNo).ToList();

                    List<string> enterpirseAppCodeList = new List<string>();
                    var enterpirseAppList = context.MngEnterpriseApp.Where(r => r.EnterpriseId == enterprise.EnterpriseId);
                    foreach (var enterpirseApp in enterpirseAppList)
                    {
                        enterpirseAppCodeList.Add(enterpirseApp.AppCode);
                    }

                    // ToList loads the editions first, so the ToString call and the SelectListItem
                    // construction run in memory instead of being translated to SQL.
                    var resultList = context.MngEdition.ToList().Select(edtion => new SelectListItem()
                    {
                        Text = edtion.EditionName,
                        Value = edtion.EditionId.ToString(),
                        Selected = false
                    }).ToList<SelectListItem>();
                    // An empty-valued prompt is placed first and preselected, so no edition is
                    // chosen by default.
                    resultList.Insert(0, new SelectListItem() { Selected = true, Value = "", Text = "请选择版本" });

                    // These ViewBag values are set before the render call that follows, so the
                    // partial can read them.
                    ViewBag.EditionList = resultList;
                    ViewBag.EnterpriseModel = enterprise;
                    ViewBag.EnterpriseAppId = enterpirseAppCodeList;
                    // The HTML string travels in ResultObject, and the calling action serializes
                    // it to JSON for the client to insert.
                    operateResult.ResultObject = RenderPartialViewToString("_editSelectAppPart", appList);
                    return operateResult;
                }
            }
            catch (Exception ex)
            {
                operateResult = ex.ToOperateResult();
            }

            return operateResult;
        }

        private OperateResult ShowBasicPart(MngEnterprise enterprise)
        {
            OperateResult operateResult = new OperateResult();
            try
            {
                // An exception thrown while rendering becomes an error result rather than a failed
                // request.
                operateResult.ResultObject = RenderPartialViewToString("_editBasicPart", enterprise);
            }
            catch (Exception ex)
            {
                operateResult = ex.ToOperateResult();
            }

            return operateResult;
        }

        private OperateResult ShowCreateDataPart(MngEnterprise enterprise)
        {
            OperateResult operateResult = new OperateResult();

            try
            {
                // The enterprise passed in supplies the view model; after SetEnterpriseApp it is
                // the freshly reloaded record.
                operateResult.ResultObject = RenderPartialViewToString("_editCreateDataPart", enterprise);
            }
            catch (Exception ex)
            {
                operateResult = ex.ToOperateResult();
            }

            return operateResult;
        }

        public ActionResult InfoSetting()
        {
            using (EntityManageContainer entity = new EntityManageContainer())
            {
                // The enterprise is found by the current site's enterprise code; if none matches,
                // the view receives null.
                MngEnterprise enterprise = entity.MngEnterprise.SingleOrDefault(s => s.EnterpriseCode == WebSite.CurrentEnterpriseCode);

                // Existence is checked on disk using the physical path, but the view is given the
                // web path. An empty string tells the view there is no logo.
                string logoPhysicalPath = WebSite.EnterpricePhysicalPath + "\\Enterprice\\logo.png";
                if (FileOperate.IsExistFile(logoPhysicalPath))
                {
                    ViewBag.EnterpriseLogo = WebSite.EnterpriceWebPath + "/Enterprice/logo.png";
                }
                else
                {
                    ViewBag.EnterpriseLogo = "";
                }

                return View(enterprise);
            }
        }
    }
}
