/*
 * Drives the department admin pages: a list of departments under one parent, an edit form, and
 * JSON save and delete actions. CreateSearchEntry builds the list filter as a LINQ predicate and
 * also puts the parent department being shown into ViewBag.CurrentDept for the view. Index then
 * hands that predicate to DeptBiz.GetDeptView. Saves and deletes pass UserState to DeptBiz along
 * with the data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using calrivan.entity.framework;
using calrivan.model.framework;
using calrivan.tools;

namespace calrivan.ui.framework.Controllers.framework
{
    public class DeptController : BaseController
    {
        /// <summary>
        /// 进入部门管理首页
        /// </summary>
        /// <returns></returns>
        public ActionResult Index()
        {
            Expression<Func<HgDept, bool>> finalExpression = CreateSearchEntry();
            //查询结果
            List<HgDept> deptList = DeptBiz.GetDeptView(finalExpression);
            // Ajax searches get only the _indexSearchPost partial.
            if (Request.IsAjaxRequest()) return PartialView("_indexSearchPost", deptList);
            return View(deptList);
        }

        /// <summary>
        /// 更新或新增一个节点
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult Edit(int? id)
        {
            // A missing id or 0 opens a blank form for a new department, with ParentDeptId preset
            // to 0.
            if (id == null || id == 0) return View(new HgDept() { ParentDeptId = 0 });
            using (EntityFrameworkContainer db = new EntityFrameworkContainer())
            {
                // Find looks up by primary key, and an unknown id returns 404.
                HgDept hgDept = db.HgDept.Find(id);
                if (hgDept == null) return HttpNotFound();
                return View(hgDept);
            }
        }

        /// <summary>
        /// 进行编辑，添加部门时候的处理
        /// </summary>
        /// <param name="dept"></param>
        /// <returns></returns>
        [HttpPost]
        public JsonResult Edit(HgDept dept)
        {
            OperateResult _result = DeptBiz.SaveDeptObject(dept, UserState);
            return Json(_result);
        }

        /// <summary>
        /// 删除某个部门
        /// </summary>
        /// <param name="deptId"></param>
        /// <returns></returns>
        [HttpPost]
        public JsonResult Delete(int deptId)
        {
            OperateResult _result = DeptBiz.DeleteDeptObject(deptId, UserState);
            return Json(_result);
        }

        /// <summary>
        /// 把查询条件生成lambda 表达式，这个是用在sql 查询里，如果你用的不是sql 你的程序也以类似的逻辑
        /// </summary>
        /// <returns></returns>
        private Expression<Func<HgDept, bool>> CreateSearchEntry()
        {
            // Starts from an always-true predicate so each condition below can be And-ed on
            // independently.
            var finalExpression = PredicateExtensions.True<HgDept>();
            //如果是get查询，默认查询跟节点下面子节点
            if (HttpContext.Request.HttpMethod == "GET")
            {
                // A GET shows the direct children of the root department, and the root becomes the
                // current department.
                HgDept rootDept = DeptBiz.GetRootDept();
                ViewBag.CurrentDept = rootDept;
                finalExpression = finalExpression.And(d => d.ParentDeptId == rootDept.DeptId);
            }
            //post ，按条件查询
            else
            {
                var container = new { txtDeptName = GetRequestFormValue("txtDeptName")
                                    };
                string txtContainsChild = GetRequestFormValue("txtContainsChild");


                //包含下级部门
                if (txtContainsChild == "1")
                {
                    //父级部门为此部门
                    var container2 = new { txtDeptIdPath = GetRequestFormValue("txtDeptIdPath") };
                    //查询
                    if (!string.IsNullOrEmpty(container2.txtDeptIdPath))
                        finalExpression = finalExpression.And(u => u.DeptIdPath.StartsWith(container2.txtDeptIdPath));
                }
                else
                {
                    // int.Parse throws when txtParentDeptId is missing or not a number, so the
                    // search form must always post it in this branch.
                    var container2 = new { parentDeptId = int.Parse(GetRequestFormValue("txtParentDeptId")) };
                    finalExpression = finalExpression.And(d => d.ParentDeptId == container2.parentDeptId);
                    //父级部门为此部门
                    ViewBag.CurrentDept = DeptBiz.GetDeptById(container2.parentDeptId);
                }

                // The name filter is added last and narrows either branch with a substring match.
                if (!string.IsNullOrEmpty(container.txtDeptName))
                    finalExpression = finalExpression.And(d => d.DeptName.Contains(container.txtDeptName));
            }
            return finalExpression;
        }
    }
}
