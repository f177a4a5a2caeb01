/*
 * Integration tests check that both sample databases exist and were seeded from the site's
 * scripts. They also run raw SQL against the HRdemo sample data: SqlParameter placeholders, an N''
 * literal, string concatenation and numeric addition. Each test starts with a fresh request
 * context from TestSite, and the first use of TestSite runs its one-time database setup.
 */
using System.Data.SqlClient;
using System.Linq;
using calrivan.entity.framework;
using Xunit;

namespace calrivan.tests
{
    /// <summary>
    /// SQL Server 替代：由脚本创建的数据库、SqlParameter 查询、T-SQL 改写
    /// </summary>
    public class SqlServerReplacementTests
    {
        public SqlServerReplacementTests()
        {
            // Touching TestSite first runs its static constructor, which creates the databases.
            // The call then installs a new session-bearing HttpContext for this test.
            TestSite.NewRequest();
        }

        [Fact]
        public void DatabasesAreCreatedFromTheShippedScripts()
        {
            Assert.True(calrivan.model.manage.DatabaseBiz.CheckDatabase("HgManage"));
            Assert.True(calrivan.model.manage.DatabaseBiz.CheckDatabase("HRdemo"));
            using (var db = new EntityFrameworkContainer("HRdemo"))
            {
                // Ordering by UserId pins the sequence, so the seeded users must be exactly these
                // two, in this id order.
                Assert.Equal(new[] { "admin", "zhangsan" }, db.HgUser.OrderBy(u => u.UserId).Select(u => u.LoginName).ToArray());
                Assert.True(db.HgPermission.Count() > 500);
            }
        }

        [Fact]
        public void SqlParameterAndConcatenatedLikeAreAccepted()
        {
            using (var db = new EntityFrameworkContainer("HRdemo"))
            {
                // @path+'%' appends a wildcard to the parameter, so "1/" matches every DeptIdPath
                // under department 1. DeptId <> @id drops department 1 itself, and top 1 with
                // descending order keeps only the highest remaining id.
                var names = db.Database.SqlQuery<string>("select top 1 DeptName from [dbo].[HgDept] where DeptIdPath like @path+'%' and DeptId <> @id order by DeptId desc",
                    new SqlParameter("@path", "1/"), new SqlParameter("@id", 1)).ToList();
                Assert.Equal(new[] { "市场部" }, names);
                int count = db.Database.SqlQuery<int>("select count(*) from HgUser where LoginName = N'zhangsan'").Single();
                Assert.Equal(1, count);
                // 字符串列 + CAST(.. AS nvarchar(n)) 为连接（示例子目录的路径），数值的 + 仍为加法
                foreach (var catalog in db.HgCatalog.Where(c => c.CatalogName == "安全知识" || c.CatalogName == "手机配件").ToList())
                    Assert.Equal(db.HgCatalog.Find(catalog.ParentCatalogId).CatalogIdPath + catalog.CatalogId + "/", catalog.CatalogIdPath);
                // CatalogId 1 plus the literal 2 must give the number 3, not a concatenated
                // string.
                Assert.Equal(3, db.Database.SqlQuery<int>("select CatalogId + 2 from HgCatalog where CatalogId = 1").Single());
            }
        }
    }
}
