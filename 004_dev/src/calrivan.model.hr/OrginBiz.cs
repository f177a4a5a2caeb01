/*
 * Builds department data for organization charts: a nested department tree, plus user counts per
 * department and per role. GetOrgin loads all departments once, and GetInfo builds the tree in
 * memory by recursion. The two count methods each run one grouped SQL query.
 */
using calrivan.entity.framework;
using calrivan.entity.hr.ViewEntity;
using System.Collections.Generic;
using System.Linq;

namespace calrivan.model.hr
{
    public class OrginBiz
    {

        /// <summary>
        /// Adds a node for each department whose ParentDeptId equals pid and recurses into that
        /// node's children list, so a new OrginTreeReport must already have a non-null children
        /// list. For example, A (parent 0) and B (parent A) give [A with children [B]].
        /// </summary>
        public static List<OrginTreeReport> GetInfo(List<HgDept> DepInfo, List<OrginTreeReport> reportEntity, int pid)
        {
            var ReDep = DepInfo.Where(p => p.ParentDeptId == pid);

            foreach (var item in ReDep)
            {
                var reportDep = new OrginTreeReport();

                reportDep.id = item.DeptId;

                reportDep.name = item.DeptName;
               
                reportEntity.Add(reportDep);
                GetInfo(DepInfo, reportDep.children, reportDep.id);
            }
            return reportEntity;
        }

        public static List<OrginTreeReport> GetOrgin()
        {
            using (var entity = new EntityFrameworkContainer())
            {
                List<OrginTreeReport> re = new List<OrginTreeReport>();

                var DepInfo = entity.HgDept.ToList();
                
                // 0 is the parent id of the top level, so departments whose parent chain never
                // reaches 0 are left out.
                return GetInfo(DepInfo, re, 0);
            }

        }


        public static List<OrginChart> DepInfo()
        {
            // Only departments with at least one user appear, because the counts come from
            // grouping HgUser rows.
            string sql = "select HgDept.DeptName name,info.value  from (select DeptId,COUNT(*) as value  from HgUser group by DeptId)as info join HgDept on HgDept.DeptId=info.DeptId";
            using (var entity = new EntityFrameworkContainer())
            {
                return entity.Database.SqlQuery<OrginChart>(sql).ToList();
            }
        }

        public static List<OrginChart> RoleInfo()
        {
            // Counts HgUserRole rows per role, so a user who holds two roles is counted under
            // each.
            string sql = "select value,HgRole.RoleName name from (select RoleId,COUNT(*)   value from HgUserRole group by RoleId) info join HgRole on HgRole.RoleId=info.RoleId";
            using (var entity = new EntityFrameworkContainer())
            {
                return entity.Database.SqlQuery<OrginChart>(sql).ToList();
            }
        }
    }
}
