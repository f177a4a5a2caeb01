/*
 * Provides the role administration pages: a paged role list with optional search filters, deleting
 * a role, creating or editing a role together with its permission codes, and editing a role's
 * permissions on their own. Reads go straight to EntityFrameworkContainer and the permission
 * cache. Every write is passed to RoleBiz with the current UserState, and the OperateResult it
 * returns is sent back as JSON. Edit and SetPermission give the view the role's current permission
 * codes and the full permission list through ViewBag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using calrivan.entity.framework;
using calrivan.model.framework;
using calrivan.control;
using calrivan.tools;

namespace calrivan.ui.framework.Controllers.framework
{
    public class RoleController : BaseController
    {
        public ActionResult Index(int pageIndex = 1, int pageSize = 10)
        {
            Expression<Func<RoleViewEntity, bool>> predicate = null;
            // Only a POST builds a filter. A GET passes a null predicate to GetRoleViewByPaging.
            if (this.Request.HttpMethod == "POST")
            {
                predicate = this.CreateSearchEntry();
            }

            PagedList<RoleViewEntity> pageEntityList = RoleBiz.GetRoleViewByPaging(predicate, pageIndex, pageSize);

            // An Ajax request receives only the results partial, so a search can refresh the grid
            // without reloading the whole page.
            if (Request.IsAjaxRequest())
                return PartialView("_indexSearchPost", pageEntityList);

            return View(pageEntityList);
        }

        [HttpPost]
        public JsonResult Delete(int roleId)
        {
            OperateResult result = RoleBiz.DeleteRoleObject(roleId, UserState);
            return Json(result);
        }

        [HttpGet]
        public ActionResult Edit(int? id)
        {
            #region 关联到视图的数据
            //角色权限编码字符串
            List<string> rolePermissionIds = new List<string>();
            // The list is put in ViewBag while still empty. The view sees codes added to it later
            // because it holds the same list object, and when a new role is created the list stays
            // empty.
            ViewBag.RolePermissionId = rolePermissionIds;
            //系统所有权限
            ViewBag.PermissionList = FrameworkCacheStrategy.PermissionCache.GetPermissionList();
            #endregion

            // A missing id or an id of 0 means a new role, so an empty HgRole is rendered.
            if (!id.HasValue || id == 0)
            {
                return View(new HgRole());
            }
            using (var Ent = new EntityFrameworkContainer())
            {
                var Model = Ent.HgRole.SingleOrDefault(s => s.RoleId == id);

                if (Model == null)
                {
                    return HttpNotFound();
                }

                // The role's permission rows are read inside the using block, while the context is
                // still open.
                var rolePermission = Model.HgRolePermission;
                foreach (var item in rolePermission)
                {
                    rolePermissionIds.Add(item.PermissionCode);
                }
                return View(Model);
            }
        }

        [ValidateAntiForgeryToken]
        [HttpPost]
        public JsonResult Edit(HgRole role)
        {
            // All permission codes arrive as one string in a hidden form field, and SaveRoleObject
            // does the parsing.
            string rpc = GetRequestFormValue("hidRolePermissionCodes");
            OperateResult result = RoleBiz.SaveRoleObject(role, rpc, UserState);
            return Json(result);
        }


        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public ActionResult SetPermission(int? id)
        {
            if (!id.HasValue || id == 0)
            {
                return this.HttpNotFound();
            }

            // A GET renders the permission form, and any other method is treated as a save.
            if (HttpContext.Request.HttpMethod == "GET")
            {
                using (var Ent = new EntityFrameworkContainer())
                {
                    var role = Ent.HgRole.SingleOrDefault(s => s.RoleId == id);

                    if (role == null)
                    {
                        return this.HttpNotFound();
                    }

                    List<string> rolePermissionIds = new List<string>();
                    var rolePermissions = Ent.HgRolePermission.Where(r => r.RoleId == role.RoleId);

                    foreach (var item in rolePermissions)
                    {
                        rolePermissionIds.Add(item.PermissionCode);
                    }

                    List<HgPermission> allPermissions = FrameworkCacheStrategy.PermissionCache.GetPermissionList();


                    ViewBag.RoleModel = role;
                    ViewBag.RolePermissionId = rolePermissionIds;

                    // The model is the full permission list, while the role and its granted codes
                    // travel in ViewBag.
                    return View(allPermissions);
                }
            }
            else
            {
                // This action carries no anti-forgery attribute because it also serves GET, so the
                // token is checked here on the save branch only, and a bad token throws.
                System.Web.Helpers.AntiForgery.Validate();
                string ids = GetRequestFormValue("permissionIds");
                OperateResult result = RoleBiz.SaveRolePermission(id.Value, ids, UserState);
                return Json(result);
            }
        }


        #region 辅助方法
        private Expression<Func<RoleViewEntity, bool>> CreateSearchEntry()
        {
            Expression<Func<RoleViewEntity, bool>> predicate;
            // The filter starts from an always-true predicate, and each non-empty field narrows it
            // with And. If both fields are empty, every role matches. For example, the key "adm"
            // with the path "1/4" keeps only roles whose name contains "adm" and whose
            // CatalogIdPath starts with "1/4".
            predicate = PredicateExtensions.True<RoleViewEntity>();

            string txtSearchKey = GetRequestFormValue("txtSearchKey");
            if (!String.IsNullOrEmpty(txtSearchKey))
                predicate = predicate.And(u => u.RoleName.Contains(txtSearchKey));

            string txtCatalogIdPath = GetRequestFormValue("txtCatalogIdPath");
            if (!String.IsNullOrEmpty(txtCatalogIdPath))
                predicate = predicate.And(u => u.CatalogIdPath.StartsWith(txtCatalogIdPath));


            return predicate;
        }
        #endregion


    }

}
