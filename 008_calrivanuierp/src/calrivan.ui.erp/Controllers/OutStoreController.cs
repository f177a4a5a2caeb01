/*
 * Handles outbound stock documents: it lists them with optional filters, shows an edit form, saves
 * a header with its detail lines, deletes documents and looks up customers. Index builds filter
 * conditions through GetSQLQueryList only on POST and passes them to OutStoreBiz for paging. The
 * GET Edit either prefills a new document or loads an existing one, with its customer name and
 * detail lines in ViewBag. The POST Edit receives the header and lines as JSON strings and passes
 * them to OutStoreBiz.SaveOutStoreObject together with a confirm flag.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using calrivan.entity.erp;
using calrivan.entity.framework;
using calrivan.model.erp;
using calrivan.model.framework;
using calrivan.tools;
using calrivan.control;
using System;

namespace calrivan.ui.erp
{
    public class OutStoreController : BaseController
    {
        /// <summary>
        /// 出库列表
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public ActionResult Index(int pageIndex = 1, int pageSize = 10)
        {
            List<SQLQuery> itemList = null;
            // On GET, itemList stays null, so the paging query gets no filter conditions; only a
            // posted search form adds them.
            if (Request.HttpMethod == "POST")
            {
                itemList = GetSQLQueryList();
            }
            PagedList<OutStoreViewEntity> pagedList = OutStoreBiz.GetOutStoreViewByPaging(itemList, pageIndex, pageSize, "");

            // AJAX search posts get only the partial that renders the result grid, while normal
            // requests get the full view.
            if (Request.IsAjaxRequest()) return PartialView("_indexSearchPost", pagedList);
            return View(pagedList);
        }

        [HttpPost]
        public JsonResult Delete(int id)
        {
            OperateResult opResult = OutStoreBiz.DeleteOutStoreObject(id, UserState);
            return Json(opResult);
        }

        [HttpGet]
        public ActionResult Edit(int? id)
        {

            using (var db = new EntityErpContainer())
            {
                // These ViewBag defaults are set first so that the view finds OperateType, Operate
                // and an empty detail list even for a new document.
                ViewBag.OperateType = "";
                ViewBag.Operate = "";
                ViewBag.OutStoreDetailList = new List<OutStoreDetailViewEntity>();

                // Both null and 0 mean a new document: it gets the next OutStoreNo from ColumnBiz
                // and the current time, and it is shown without being saved.
                if (id == null || id == 0)
                {
                    ErpOutStore _outStore = new ErpOutStore();
                    _outStore.OutStoreNo = ColumnBiz.GetNextColumnCodeValue("ErpOutStore", "OutStoreNo");
                    _outStore.OutStoreDate = DateTime.Now;
                    return View(_outStore);
                }

                var outStore = db.ErpOutStore.SingleOrDefault(p => p.OutStoreId == id);
                if (outStore == null)
                {
                    return HttpNotFound();
                }
                var m_Customer = db.ErpCustomer.SingleOrDefault(p => p.CustomerId == outStore.CustId);
                // If no customer matches CustId, CustomerName is left unset in ViewBag.
                if (m_Customer != null)
                {
                    ViewBag.CustomerName = m_Customer.CustomerName;
                }
                var operateType = string.Empty;
                // operateType is taken from the query string and passed to the view unchanged; it
                // is empty when absent.
                if (Request.QueryString["operateType"] != null)
                    operateType = Convert.ToString(Request.QueryString["operateType"]);
                ViewBag.OutStoreDetailList = OutStoreBiz.GetOutStoreDetailView(id);
                ViewBag.OperateType = operateType;
                ViewBag.Operate = "Edit";
                ViewBag.StoreId = outStore.StoreId;
                return View(outStore);

            }


        }

        [HttpPost]
        public JsonResult Edit()
        {
            var _outStore = GetRequestFormValue("outStore");
            var _productList = GetRequestFormValue("productList");
            bool _isConfirm = Convert.ToBoolean(GetRequestFormValue("isConfirm"));  //是否确认
            // Both JSON strings must be present; otherwise an error result is returned without
            // calling the business layer.
            if (string.IsNullOrWhiteSpace(_outStore) || string.IsNullOrEmpty(_productList))
            {
                return Json(new OperateResult() { HasError = true, Message = "参数丢失,请重新执行此操作" });
            }
            else
            {
                try
                {
                    var _outStoreObject = Newtonsoft.Json.JsonConvert.DeserializeObject<ErpOutStore>(_outStore);
                    var _productListObject = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ErpOutStoreDetail>>(_productList);
                    // The header and its detail lines are saved in one call, and the OperateResult
                    // goes back to the client as JSON.
                    var result = OutStoreBiz.SaveOutStoreObject(_outStoreObject, _productListObject, UserState, _isConfirm);
                    return Json(result);
                }
                catch (Exception)
                {
                    // Exceptions from deserialization or saving are rethrown unchanged rather than
                    // turned into an OperateResult.
                    throw;
                }
            }

        }

        [HttpPost]
        [UserRight(CheckRight = false)]
        public JsonResult GetCustomer()
        {
            OperateResult oper = new OperateResult();
            // The customer found for the posted custId is returned inside ResultObject of an
            // otherwise default OperateResult.
            int _custId = Convert.ToInt32(GetRequestFormValue("custId"));
            oper.ResultObject = CustomerBiz.GetCustomerById(_custId);
            return Json(oper);
        }


        /// <summary>
        /// Builds at most one condition, matching the search key against the SKU or the product
        /// name, with single quotes doubled.
        /// </summary>
        private List<SQLQuery> GetSQLQueryListSelect()
        {
            List<SQLQuery> itemList = new List<SQLQuery>();
            //搜索选择采购合同
            string searchKey = GetRequestFormValue("txtSearchKey");
            if (!string.IsNullOrEmpty(searchKey))
            {
                itemList.Add(new SQLQuery("(otherErpInStoreDetail.Sku LIKE '%{0}%' OR ErpProduct.ProductName LIKE '%{0}%')", searchKey.Replace("'", "''")));
            }
            return itemList;
        }

        /// <summary>
        /// 获取查询项
        /// </summary>
        /// <returns></returns>
        private List<SQLQuery> GetSQLQueryList()
        {
            List<SQLQuery> itemList = new List<SQLQuery>();
            //搜索关键词
            string searchKey = GetRequestFormValue("txtSearchKey");
            if (!string.IsNullOrEmpty(searchKey))
            {
                // Doubling single quotes keeps the key inside the SQL string literal; for example,
                // O'Neil becomes O''Neil.
                var _safeKey = searchKey.Replace("'", "''");
                // The same escaped key fills both placeholders, so either number field may match.
                itemList.Add(new SQLQuery("(ErpOutStore.OutStoreNo LIKE '%{0}%' OR ErpOutStore.RelationNo LIKE '%{1}%')", _safeKey, _safeKey));
            }

            var _storeId = GetRequestFormValue("txtStoreId");          //仓库Id
            int _storeIdValue;
            // A non-numeric store id is ignored rather than rejected, and the parsed int is
            // written back so that only digits enter the condition.
            if (!string.IsNullOrEmpty(_storeId) && int.TryParse(_storeId, out _storeIdValue))
            {
                itemList.Add(new SQLQuery("ErpOutStore.StoreId = {0}", _storeIdValue.ToString()));
            }
            var _custId = GetRequestFormValue("txtCustId");             //客户Id
            int _custIdValue;
            if (!string.IsNullOrEmpty(_custId) && int.TryParse(_custId, out _custIdValue))
            {
                itemList.Add(new SQLQuery("ErpOutStore.CustId = {0}", _custIdValue.ToString()));
            }

            var _outStoreType = GetRequestFormValue("txtOutStoreType");     //出库类型
            if (!string.IsNullOrEmpty(_outStoreType))
            {
                // The outbound type is compared as a quoted string, so its quotes are doubled as
                // well.
                itemList.Add(new SQLQuery("ErpOutStore.OutStoreType = '{0}'", _outStoreType.Replace("'", "''")));
            }

            string _statusCode = GetRequestFormValue("txtStatusCode");     //上架状态
            // "1" filters to verified documents and "-1" to those awaiting verification; any other
            // value, including empty, adds no status filter.
            if (_statusCode == "1")
            {
                itemList.Add(new SQLQuery("ErpOutStore.StatusCode = {0}", ((short)DocumentStatus.Verified).ToString()));
            }
            else if (_statusCode == "-1")
            {
                itemList.Add(new SQLQuery("ErpOutStore.StatusCode = {0}", ((short)DocumentStatus.WaitVerification).ToString()));
            }

            // When no field is filled, the list is empty, which gives an unfiltered query, just as
            // a null list does on GET.
            return itemList;
        }
    }
}
