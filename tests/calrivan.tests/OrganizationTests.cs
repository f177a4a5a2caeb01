/*
 * Tests department tree paths, role permission saving and when permission changes reach a session,
 * using the demo enterprise's seeded departments, roles and users. Each test starts a fresh
 * request in the constructor and logs in itself. Controllers are built through TestSite and
 * actions are called directly. Results are read back through DeptBiz and the framework entity
 * container, with AccountTests.Ok asserting success.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using calrivan.entity.framework;
using calrivan.model.framework;
using calrivan.ui.framework.Controllers.framework;
using Newtonsoft.Json.Linq;
using Xunit;

namespace calrivan.tests
{
    /// <summary>
    /// 部门（树形路径）、角色与权限
    /// </summary>
    public class OrganizationTests
    {
        public OrganizationTests()
        {
            // A new request for each test instance, so no login or session carries over between
            // tests.
            TestSite.NewRequest();
        }

        [Fact]
        public void DepartmentPathsFollowAddMoveAndDelete()
        {
            TestSite.Login("admin");
            var dept = TestSite.Controller<DeptController>("Dept", "Edit");
            var a = new HgDept { DeptName = "测试部", ParentDeptId = 1 };
            AccountTests.Ok(dept.Edit(a));
            var b = new HgDept { DeptName = "测试一组", ParentDeptId = a.DeptId };
            AccountTests.Ok(dept.Edit(b));
            // A path lists ancestor ids from the root with a trailing slash and is followed here
            // by the level: a under department 1 is "1/a/" at level 2, and its child b is at level
            // 3.
            Assert.Equal(new[] { "1/" + a.DeptId + "/ 2", "1/" + a.DeptId + "/" + b.DeptId + "/ 3" }, new[] { DeptPath(a.DeptId), DeptPath(b.DeptId) });
            // A name of only a space counts as empty.
            Assert.Equal("组织名称不允许为空", TestSite.Result(dept.Edit(new HgDept { DeptName = " " })).GetValue("DeptName"));

            // 移到研发部下：下级部门的路径和级别随之改变；不能移到自己的下级部门下
            HgDept moved = DeptBiz.GetDeptById(a.DeptId);
            moved.ParentDeptId = 2;
            AccountTests.Ok(dept.Edit(moved));
            // Moving a under department 2 also rewrites b's path and raises both levels by one.
            Assert.Equal(new[] { "1/2/" + a.DeptId + "/ 3", "1/2/" + a.DeptId + "/" + b.DeptId + "/ 4" }, new[] { DeptPath(a.DeptId), DeptPath(b.DeptId) });
            moved = DeptBiz.GetDeptById(a.DeptId);
            moved.ParentDeptId = b.DeptId;
            // A department cannot be moved under its own child, and the error is attached to
            // ParentDeptId.
            Assert.Equal("上级组织不允许同时是当前组织的下级组织", TestSite.Result(dept.Edit(moved)).GetValue("ParentDeptId"));

            var parents = (ContentResult)TestSite.Controller<DeptTreeController>("DeptTree", "LoadParentDepts").LoadParentDepts(b.DeptId);
            Assert.Equal(new[] { "总部", "研发部", "测试部", "测试一组" }, JArray.Parse(parents.Content).Select(d => (string)d["DeptName"]));
            var index = (ViewResult)TestSite.Controller<DeptController>("Dept", "Index").Index();
            // The index lists only the root's direct children, so the test department now under
            // department 2 is not among them.
            Assert.Equal(new[] { "研发部", "市场部" }, ((List<HgDept>)index.Model).Select(d => d.DeptName));

            // Department 2 still has users, so its deletion is refused.
            Assert.Equal("当前组织中存在有用户信息,无法执行此操作", TestSite.Result(dept.Delete(2)).Message);
            AccountTests.Ok(dept.Delete(a.DeptId));
            // Deleting a also removes its child b and clears HasChild on department 2, which no
            // longer has sub-departments.
            Assert.Null(DeptBiz.GetDeptById(b.DeptId));
            Assert.False(DeptBiz.GetDeptById(2).HasChild);
            Assert.Equal("未发现编号为[" + a.DeptId + "]的组织", TestSite.Result(dept.Delete(a.DeptId)).Message);
        }

        private static string DeptPath(int deptId)
        {
            HgDept dept = DeptBiz.GetDeptById(deptId);
            // Path and level joined into one string, so a whole department state is compared in a
            // single assertion.
            return dept.DeptIdPath + " " + dept.LevelNum;
        }

        [Fact]
        public void RolePermissionCodesAreReplacedAndTakeEffectAtTheNextLogin()
        {
            TestSite.Login("admin");
            // The hidden field holds the role's permission codes as a comma list.
            var form = new NameValueCollection { { "hidRolePermissionCodes", "m_dept,m_dept_index" } };
            var role = new HgRole { RoleName = "测试角色" };
            AccountTests.Ok(TestSite.Controller<RoleController>("Role", "Edit", form).Edit(role));
            Assert.Equal("m_dept,m_dept_index", Codes(role.RoleId));
            // Saving writes an operation log whose primary key value is the role id.
            Assert.Equal(role.RoleId.ToString(), LastLogKey());
            Assert.Equal("当前角色名称已经存在", TestSite.Result(TestSite.Controller<RoleController>("Role", "Edit", form).Edit(new HgRole { RoleName = "员工" })).GetValue("RoleName"));
            // The trailing comma is ignored, and the new list replaces the old codes instead of
            // adding to them.
            form["hidRolePermissionCodes"] = "m_role_index,";
            AccountTests.Ok(TestSite.Controller<RoleController>("Role", "Edit", form).Edit(role));
            Assert.Equal("m_role_index", Codes(role.RoleId));
            var admin = TestSite.Controller<RoleController>("Role", "Delete");
            Assert.False(RoleBiz.SaveRolePermission(role.RoleId, "m_syslog,m_syslog_index", admin.UserState).HasError);
            Assert.Equal("m_syslog,m_syslog_index", Codes(role.RoleId));
            AccountTests.Ok(admin.Delete(role.RoleId));
            // Deleting the role also removes its permission rows, so Codes returns an empty
            // string.
            Assert.Equal("", Codes(role.RoleId));
            Assert.Equal(role.RoleId.ToString(), LastLogKey());

            // 给角色“员工”部门管理的权限：张三已登录的会话不变，重新登录后可以打开部门管理
            string staffCodes = Codes(1);
            // Keeps the staff user's context so it can be made current again after the permission
            // change.
            HttpContext zhangsan = TestSite.NewRequest();
            TestSite.Login("zhangsan");
            Assert.False(TestSite.Controller<DeptController>("Dept", "Index").UserState.CheckUserRight("Dept", "Index"));
            TestSite.NewRequest();
            TestSite.Login("admin");
            var permissions = (ViewResult)TestSite.Controller<RoleController>("Role", "SetPermission").SetPermission(1);
            // SetPermission shows the role's current codes. They are sorted ordinally so they
            // compare with Codes.
            Assert.Equal(staffCodes, string.Join(",", ((List<string>)permissions.ViewBag.RolePermissionId).OrderBy(c => c, System.StringComparer.Ordinal)));
            try
            {
                Assert.False(RoleBiz.SaveRolePermission(1, staffCodes + ",m_dept,m_dept_index", admin.UserState).HasError);
                HttpContext.Current = zhangsan;
                // The staff user's already open session still lacks the new right, since rights
                // are read at login.
                Assert.False(TestSite.Controller<DeptController>("Dept", "Index").UserState.CheckUserRight("Dept", "Index"));
                TestSite.Login("zhangsan");
                Assert.True(TestSite.Controller<DeptController>("Dept", "Index").UserState.CheckUserRight("Dept", "Index"));
            }
            finally
            {
                // Restored even if an assertion fails, so the staff role keeps its seeded rights.
                RoleBiz.SaveRolePermission(1, staffCodes, admin.UserState);
            }
        }

        /// <summary>
        /// 最近一条操作日志记录的主键值
        /// </summary>
        private static string LastLogKey()
        {
            using (var db = new EntityFrameworkContainer())
                return db.HgOperateLog.OrderByDescending(l => l.LogId).First().PrimaryKeyValue;
        }

        private static string Codes(int roleId)
        {
            using (var db = new EntityFrameworkContainer())
                return string.Join(",", db.HgRolePermission.Where(p => p.RoleId == roleId).Select(p => p.PermissionCode).ToList().OrderBy(c => c, System.StringComparer.Ordinal));
        }
    }
}
