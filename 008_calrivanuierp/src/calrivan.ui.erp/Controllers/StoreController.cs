/*
 * Handles store administration in the ERP web UI: a searchable, paged store list; creating and
 * editing stores; deleting stores; maintaining a store's three address records; and managing shelf
 * positions. Store and address actions open their own EntityErpContainer and save directly, while
 * shelf-position and enable actions pass ids or deserialized JSON to StoreBiz together with the
 * current UserState. JSON actions report their outcome as an OperateResult, and caught exceptions
 * are turned into one with ToOperateResult. The Index page (non-AJAX) and the Edit form clear the
 * user's temporary "Store" upload files before rendering, so only images uploaded during the
 * current edit are moved when a new store is saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using calrivan.entity.erp;
using calrivan.control;
using calrivan.tools;
using calrivan.model.framework;
using calrivan.model.erp;
using calrivan.entity.framework;
using Newtonsoft.Json;

namespace calrivan.ui.erp
{
    /// <summary>
    /// GetRequestFormValue and UserState are not declared in this class, so they come from
    /// BaseController or its ancestors.
    /// </summary>
    public class StoreController : BaseController
    {
        /// <summary>
        /// 门店列表
        /// </summary>
        /// <returns></returns>
        public ActionResult Index(int pageIndex = 1, int pageSize = 10)
        {
            using (var db = new EntityErpContainer())
            {
                // Starts as an unfiltered query, so a GET request lists every store.
                var result = db.ErpStore.AsQueryable();

                // Only a POST (the search form) applies the keyword filter; it matches stores
                // whose number or name contains the text.
                if (Request.HttpMethod == "POST")
                {
                    var searchKey = GetRequestFormValue("txtSearchKey");

                    result = result.Where(a => a.StoreNo.Contains(searchKey) || a.StoreName.Contains(searchKey));
                }

                // Sorting by StoreId descending puts the most recently inserted stores first
                // before the page is cut out.
                var list = result.OrderByDescending(a => a.StoreId).ToPagedList(pageIndex, pageSize);
                // AJAX requests get only the result partial, which keeps the page shell and skips
                // the temp-file cleanup below.
                if (Request.IsAjaxRequest())
                    return PartialView("_IndexSearchPost", list);
                else
                {
                    // Clears this user's leftover temporary store uploads whenever the full list
                    // page is shown.
                    FileHelper.DeleteAllTempFiles("Store",UserState.User.UserId);
                    return View(list);
                }
            }
        }

        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public ActionResult ShelfPosition(int? storeId = 0, int pageIndex = 1, int pageSize = 10)
        {
            var strWhere = new List<SQLQuery>();
            // A null storeId fails the lifted "> 0" comparison, so both null and non-positive ids
            // fall through to HttpNotFound.
            if (storeId > 0 && storeId != null)
            {
                // The store id is passed as a string value alongside a "{0}" placeholder
                // condition; StoreBiz builds the paged shelf-position query from this list.
                strWhere.Add(new SQLQuery("StoreId ={0}", storeId.ToString()));
            }
            else
            {
                return HttpNotFound();
            }
            PagedList<ErpShelfPosition> result = StoreBiz.GetErpShelfPositionViewByPaging(strWhere, pageIndex, pageSize);
            if (Request.IsAjaxRequest())
                return PartialView("_shelfPositionPost", result);
            else
                return View(result);
        }

        /// <summary>
        /// 删除门店
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public JsonResult Delete(int id)
        {
            OperateResult oper = new OperateResult();

            try
            {
                using (EntityErpContainer db = new EntityErpContainer())
                {
                    // Looks the store up by id, then removes it and commits in the same context;
                    // any exception becomes an error OperateResult instead of propagating.
                    var store = db.ErpStore.SingleOrDefault(s => s.StoreId == id);

                    db.ErpStore.Remove(store);
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                oper = ex.ToOperateResult();
            }

            return Json(oper);
        }

        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public ActionResult StoreSettingIndex(int storeId = 0)
        {
            // Each address kind is wrapped in a one-item list, so the view always gets exactly one
            // entry per kind: the stored record or a blank ErpAddress.
            List<ErpAddress> relist = new List<ErpAddress>();
            List<ErpAddress> deSendlist = new List<ErpAddress>();
            List<ErpAddress> renSendlist = new List<ErpAddress>();
            using (var db = new EntityErpContainer())
            {
                // Loads the store name for the page heading.
                this.ViewBag.storeName = db.ErpStore.Where(m => m.StoreId == storeId).FirstOrDefault().StoreName;
                //收货资料
                var dd = db.ErpAddress.SingleOrDefault(s => s.RelationId == storeId && s.RelationType == "storerecipient");
                if (dd == null)
                    relist.Add(new ErpAddress());
                else
                    relist.Add(dd);

                this.ViewBag.getAddressInfo = relist;
                //大陆发货人信息
                var deSend = db.ErpAddress.SingleOrDefault(s => s.RelationId == storeId && s.RelationType == "storesendCN");
                if (deSend == null)
                    deSendlist.Add(new ErpAddress());
                else
                    deSendlist.Add(deSend);

                this.ViewBag.sendAddressInfo = deSendlist;

                //境外发货人信息
                var rensend = db.ErpAddress.SingleOrDefault(s => s.RelationId == storeId && s.RelationType == "storesendEN");
                if (rensend == null)
                    renSendlist.Add(new ErpAddress());
                else
                    renSendlist.Add(rensend);
                this.ViewBag.returnAddressInfo = renSendlist;

                return View();
            }
        }

        /// <summary>
        /// 门店设置
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public ActionResult StoreSettingIndex()
        {
            OperateResult result = new OperateResult();
            string recipientInfoStr = GetRequestFormValue("RecipientInfo");
            string SendInfoStr = GetRequestFormValue("SendInfo");
            string ReturnInfoStr = GetRequestFormValue("ReturnInfo");
            try
            {
                // The three address blocks arrive as JSON strings in separate form fields;
                // RelationId and the field values come from that JSON, not from this action.
                var recip = JsonConvert.DeserializeObject<ErpAddress>(recipientInfoStr);
                var send = JsonConvert.DeserializeObject<ErpAddress>(SendInfoStr);
                var getSend = JsonConvert.DeserializeObject<ErpAddress>(ReturnInfoStr);
                using (var db = new EntityErpContainer())
                {
                    // An AddressId of 0 marks a block that was never saved: it is inserted with
                    // its tag, default flag, creator and creation time.
                    if (recip.AddressId == 0)
                    {
                        recip.RelationType = "storerecipient";
                        recip.IsDefault = true;
                        recip.CreateTime = DateTime.Now;
                        recip.Creator = UserState.User.RealName;
                        db.ErpAddress.Add(recip);
                        db.SaveChanges();
                    }
                    else
                    {
                        // Attaching the deserialized object with state Modified makes SaveChanges
                        // issue an UPDATE keyed by AddressId without first loading the row.
                        var affect = db.Entry(recip);
                        affect.State = System.Data.Entity.EntityState.Modified;
                        affect.Property(s => s.Contact).IsModified = true;
                        affect.Property(s => s.MobilePhone).IsModified = true;
                        affect.Property(s => s.TelePhone).IsModified = true;
                        affect.Property(s => s.ZipCode).IsModified = true;
                        affect.Property(s => s.Country).IsModified = true;
                        affect.Property(s => s.Address).IsModified = true;
                        affect.Property(s => s.Company).IsModified = true;
                        affect.Property(s => s.Email).IsModified = true;
                        //新加地区
                        affect.Property(s => s.Province).IsModified = true;
                        affect.Property(s => s.City).IsModified = true;
                        affect.Property(s => s.Area).IsModified = true;
                        affect.Property(s => s.FullAddress).IsModified = true;
                        // These assignments come after attaching and are still written, because
                        // SaveChanges reads the current property values.
                        recip.OperateTime = DateTime.Now;
                        recip.Operator = UserState.User.RealName;
                        recip.IsDefault = true;
                        recip.RelationType = "storerecipient";
                        db.SaveChanges();
                    }
                    // Each block is committed separately, so if a later block fails, earlier
                    // blocks stay saved and the error is returned as JSON.
                    if (send.AddressId == 0)
                    {
                        send.RelationType = "storesendCN";
                        send.IsDefault = true;
                        send.CreateTime = DateTime.Now;
                        send.Creator = UserState.User.RealName;
                        db.ErpAddress.Add(send);
                        db.SaveChanges();
                    }
                    else
                    {
                        var affect = db.Entry(send);
                        affect.State = System.Data.Entity.EntityState.Modified;
                        affect.Property(s => s.Contact).IsModified = true;
                        affect.Property(s => s.MobilePhone).IsModified = true;
                        affect.Property(s => s.TelePhone).IsModified = true;
                        affect.Property(s => s.ZipCode).IsModified = true;
                        affect.Property(s => s.Country).IsModified = true;
                        affect.Property(s => s.Address).IsModified = true;
                        affect.Property(s => s.Company).IsModified = true;
                        affect.Property(s => s.Email).IsModified = true;
                        //新加地区
                        affect.Property(s => s.Province).IsModified = true;
                        affect.Property(s => s.City).IsModified = true;
                        affect.Property(s => s.Area).IsModified = true;
                        affect.Property(s => s.FullAddress).IsModified = true;
                        send.OperateTime = DateTime.Now;
                        send.Operator = UserState.User.RealName;
                        send.IsDefault = true;
                        send.RelationType = "storesendCN";
                        db.SaveChanges();
                    }
                    // The third address ("ReturnInfo" in the form, returnAddressInfo in the view)
                    // is stored under the "storesendEN" tag.
                    if (getSend.AddressId == 0)
                    {
                        getSend.RelationType = "storesendEN";
                        getSend.IsDefault = true;
                        getSend.CreateTime = DateTime.Now;
                        getSend.Creator = UserState.User.RealName;
                        db.ErpAddress.Add(getSend);
                        db.SaveChanges();
                    }
                    else
                    {
                        var affect = db.Entry(getSend);
                        affect.State = System.Data.Entity.EntityState.Modified;
                        affect.Property(s => s.Contact).IsModified = true;
                        affect.Property(s => s.MobilePhone).IsModified = true;
                        affect.Property(s => s.TelePhone).IsModified = true;
                        affect.Property(s => s.ZipCode).IsModified = true;
                        affect.Property(s => s.Country).IsModified = true;
                        affect.Property(s => s.Address).IsModified = true;
                        affect.Property(s => s.Company).IsModified = true;
                        affect.Property(s => s.Email).IsModified = true;
                        //新加地区
                        affect.Property(s => s.Province).IsModified = true;
                        affect.Property(s => s.City).IsModified = true;
                        affect.Property(s => s.Area).IsModified = true;
                        affect.Property(s => s.FullAddress).IsModified = true;
                        getSend.OperateTime = DateTime.Now;
                        getSend.Operator = UserState.User.RealName;
                        getSend.RelationType = "storesendEN";
                        getSend.IsDefault = true;
                        db.SaveChanges();
                    }

                }
                return Json(result);
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
                return Json(result);
            }
        }

        /// <summary>
        /// 新增或编辑门店
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult Edit(int? id)
        {
            // Starts the edit session with an empty temp upload folder, so images later moved into
            // a new store's folder come only from this session.
            FileHelper.DeleteAllTempFiles("Store", UserState.User.UserId);
            var store = new ErpStore();
            // A missing or zero id means create: the store starts active and gets the next code
            // from ColumnBiz for ErpStore.StoreNo.
            if (id == null || id == 0)
            {
                store.IsActive = true;
                store.StoreNo = ColumnBiz.GetNextColumnCodeValue("ErpStore", "StoreNo");
                return View(store);
            }
            else
            {
                using (var db = new EntityErpContainer())
                {
                    store = db.ErpStore.SingleOrDefault(s => s.StoreId == id);
                    if (store == null)
                    {
                        return HttpNotFound();
                    }
                    return View(store);
                }
            }
        }

        /// <summary>
        /// 新增/修改
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(ErpStore model)
        {
            try
            {
                // Remarks are HTML posted URL-encoded in a hidden field and decoded here instead
                // of coming from model binding.
                string strRemarks = HttpUtility.UrlDecode(Request.Form["hidRemarks"]);

                // Physical folder for store images, split by enterprise code; temp uploads sit
                // under Temp\<userId>, and saved stores use <storeId>.
                var storeIamgePath = HttpRuntime.AppDomainAppPath + "UploadFiles\\" + WebSite.CurrentEnterpriseCode + "\\Store";

                using (var db = new EntityErpContainer())
                {
                    // A non-zero StoreId updates an existing store by attaching the posted model.
                    if (model.StoreId != 0)
                    {

                        var affect = db.Entry(model);
                        affect.State = System.Data.Entity.EntityState.Modified;

                        affect.Property(s => s.StoreId).IsModified = true;
                        affect.Property(s => s.StoreName).IsModified = true;
                        affect.Property(s => s.Head).IsModified = true;
                        affect.Property(s => s.Address).IsModified = true;
                        affect.Property(s => s.Telephone).IsModified = true;
                        affect.Property(s => s.StoreType).IsModified = true;
                        affect.Property(s => s.Remarks).IsModified = true;
                        affect.Property(s => s.ManageState).IsModified = true;
                        affect.Property(s => s.IsActive).IsModified = true;
                        // Set after attaching yet still saved, because SaveChanges reads the
                        // current value.
                        model.Remarks = strRemarks;
                        db.SaveChanges();
                    }
                    else
                    {
                        // The first save inserts the store and yields its generated StoreId, which
                        // the image paths below need.
                        db.ErpStore.Add(model);
                        db.SaveChanges();

                        // Rewrites image URLs in the remarks from the user's temp URL to the
                        // store's own URL; for example, with StoreId 42, ".../Store/Temp/<userId>"
                        // becomes ".../Store/42".
                        strRemarks = FileOperate.ReplaceHtmlImageUrl(strRemarks, "/UploadFiles/" + WebSite.CurrentEnterpriseCode + "/Store/Temp/" + UserState.User.UserId, "/UploadFiles/" + WebSite.CurrentEnterpriseCode + "/Store/" + model.StoreId);

                        string oldPath = storeIamgePath + "\\Temp\\" + UserState.User.UserId;

                        string newPath = storeIamgePath + "\\" + model.StoreId;

                        // Moves the uploaded files on disk so the rewritten URLs point to existing
                        // files.
                        FileOperate.MoveDir(oldPath, newPath);

                        // A second save is needed to store the rewritten remarks on the row
                        // inserted above.
                        var affect = db.Entry(model);
                        affect.State = System.Data.Entity.EntityState.Modified;
                        model.Remarks = strRemarks;
                        db.SaveChanges();

                    }
                    return RedirectToAction("Index", "Store");
                }
            }
            catch
            {
                // Any failure while saving or moving files shows the form again with the posted
                // values.
                return View(model);
            }
        }

        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        [HttpPost]
        public JsonResult EnableStore()
        {
            string id = GetRequestFormValue("id");
            string type = GetRequestFormValue("type");
            // Both the store id and the type value are required; without either, nothing is called
            // and an error result is returned.
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(type))
            {
                return Json(new OperateResult { HasError = true, Message = "参数丢失,请重新执行此操作" });
            }
            else
            {
                // The id is converted to an int and passed, with the type string and the current
                // user state, to StoreBiz, whose result goes back as JSON.
                var result = StoreBiz.EnableStore(Convert.ToInt32(id), type, UserState);
                return Json(result);
            }
        }
        [HttpPost]
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public JsonResult SavePosition()
        {
            string positionList = GetRequestFormValue("positionList");

            // The shelf positions arrive as a single JSON array in the "positionList" form field.
            if (string.IsNullOrEmpty(positionList))
            {
                return Json(new OperateResult { HasError = true, Message = "参数丢失,请重新执行此操作" });
            }
            else
            {
                // The whole deserialized list goes to StoreBiz in one call, along with the current
                // user state.
                var result = JsonConvert.DeserializeObject<List<ErpShelfPosition>>(positionList);
                OperateResult oper = StoreBiz.SaveShellPosition(result, UserState);
                return Json(oper);
            }
        }
        [HttpPost]
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public JsonResult DeletePosition()
        {
            string shelfPositionId = GetRequestFormValue("shelfPositionId");
            if (string.IsNullOrEmpty(shelfPositionId))
            {
                return Json(new OperateResult { HasError = true, Message = "参数丢失,请重新执行此操作" });
            }
            else
            {
                // The posted id is parsed to an int and the delete is handed to StoreBiz with the
                // current user state; its result is returned unchanged.
                var result = StoreBiz.DeleteShellPosition(int.Parse(shelfPositionId), UserState);

                return Json(result);
            }
        }
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        [HttpPost]
        public JsonResult EnablePosition()
        {
            string id = GetRequestFormValue("id");
            if (string.IsNullOrEmpty(id))
            {
                return Json(new OperateResult { HasError = true, Message = "参数丢失,请重新执行此操作" });
            }
            else
            {
                // Shelf-position enabling takes only an id, unlike EnableStore, which also needs a
                // type value.
                var result = StoreBiz.EnableShellPosition(int.Parse(id), UserState);
                return Json(result);
            }
        }

    }
}
