/*
 * Returns department tree data as JSON text for a client tree. LoadRoot and LoadDept each send one
 * department with its direct children under a Children array, so the tree can be expanded one
 * level at a time. LoadParentDepts sends the chain of departments from the top down to a given
 * one. All three shape each department the same way through ConvertDeptToJobject and write the
 * result with JObject or JArray ToString rather than returning a JsonResult.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using calrivan.entity.framework;
using calrivan.model.framework;
using Newtonsoft.Json.Linq;
using calrivan.tools;

namespace calrivan.ui.framework.Controllers.framework
{
    public class DeptTreeController : Controller
    {
        /// <summary>
        ///加载根节点以及它的第二层子节点        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ActionResult LoadRoot()
        {
            using (EntityFrameworkContainer db = new EntityFrameworkContainer())
            {
                // The root comes from DeptBiz, while its children are read through this action's
                // own context.
                var dept = DeptBiz.GetRootDept();
                JObject jsonTree = new JObject(this.ConvertDeptToJobject(dept));
                //一级子树
                var deptList = from u in db.HgDept where u.ParentDeptId == dept.DeptId select u;
                JArray childrenArray = new JArray();
                foreach (HgDept d in deptList)
                {
                    childrenArray.Add(new JObject(this.ConvertDeptToJobject(d)));
                }
                //增加children 节点
                jsonTree.Add("Children", childrenArray);
                
                return Content(jsonTree.ToString());
            }
        }

        /// <summary>
        /// 加载一个部门，以及他下一级子树
        /// </summary>
        /// <param name="deptId"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult LoadDept(int deptId)
        {
            using (EntityFrameworkContainer db = new EntityFrameworkContainer())
            {
                var dept = db.HgDept.SingleOrDefault(d => d.DeptId == deptId);
                JObject jsonTree = new JObject(this.ConvertDeptToJobject(dept));
                //一级子树
                var deptList = from u in db.HgDept.OrderBy(u => u.OrderNo) where u.ParentDeptId == dept.DeptId select u;
                JArray childrenArray = new JArray();
                foreach (HgDept d in deptList)
                {
                    childrenArray.Add(new JObject(this.ConvertDeptToJobject(d)));
                }
                //增加children 节点
                jsonTree.Add("Children", childrenArray);
                return Content(jsonTree.ToString());
            }
        }

        /// <summary>
        /// 加载当前部门和他的所有父级部门列表
        /// </summary>
        /// <param name="deptId"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult LoadParentDepts(int deptId)
        {
            using (EntityFrameworkContainer db = new EntityFrameworkContainer())
            {
                var dept = db.HgDept.SingleOrDefault(d => d.DeptId == deptId);
                // Matches every department whose DeptIdPath is a prefix of the target's path,
                // which covers the department itself and the departments above it; the StartsWith
                // test runs against each row's path.
                var deptList = from d in db.HgDept where dept.DeptIdPath.StartsWith(d.DeptIdPath) select d;
                // Sorting by LevelNum puts the top of the chain first and the target last, as a
                // breadcrumb would need.
                deptList = deptList.OrderBy(d => d.LevelNum);
                JArray deptArray = new JArray();
                foreach (HgDept h in deptList)
                {
                    deptArray.Add(new JObject(this.ConvertDeptToJobject(h)));
                }

                // JToken.ToString writes indented JSON, and the client receives it as plain
                // content.
                return Content(deptArray.ToString());
            }
        }

        /// <summary>
        /// 转换hgdept 为jobject
        /// </summary>
        /// <param name="dept"></param>
        /// <returns></returns>
        private Newtonsoft.Json.Linq.JObject ConvertDeptToJobject(HgDept dept)
        {
            //json
            Newtonsoft.Json.Linq.JObject deptObject = new JObject();

            // The ten fields are written under their property names, so clients read the same keys
            // from every action here; null string fields become JSON null.
            deptObject.Add("DeptId", dept.DeptId);
            deptObject.Add("DeptIdPath", dept.DeptIdPath);
            deptObject.Add("DeptName", dept.DeptName);
            deptObject.Add("HasChild", dept.HasChild);
            deptObject.Add("LevelNum", dept.LevelNum);
            deptObject.Add("OrderNo", dept.OrderNo);
            deptObject.Add("ParentDeptId", dept.ParentDeptId);
            deptObject.Add("Remarks", dept.Remarks);
            deptObject.Add("CreateTime", dept.CreateTime);
            deptObject.Add("Creator", dept.Creator);
            return deptObject;

        }
    }
}
