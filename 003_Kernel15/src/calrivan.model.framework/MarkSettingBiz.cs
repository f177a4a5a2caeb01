/*
 * Maintains tag definitions (HgMark) and assigns tags to records (HgMarkRelation). Reads use LINQ
 * over the context, and deletes use raw SQL, one of them delegating to MarkRelationBiz. UpdateMark
 * adds missing tag links for several records in one save. It reuses
 * MarkRelationBiz.BuildInParameters for its lookup.
 */
using calrivan.entity.framework;
using calrivan.tools;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace calrivan.model.framework
{
    /// <summary>
    /// 标签设置
    /// </summary>
    public class MarkSettingBiz
    {
        /// <summary>
        /// 获取标签
        /// </summary>
        /// <returns></returns>
        public static List<HgMark> GetMark(string markGroup, bool isDisplaySystem = true)
        {
            List<HgMark> list = new List<HgMark>();
            using (EntityFrameworkContainer ef = new EntityFrameworkContainer())
            {
                // With isDisplaySystem false, rows flagged IsSystem are left out; both branches
                // sort by OrderNo.
                if (isDisplaySystem)
                {
                    list = ef.HgMark.Where(s => s.MarkGroup == markGroup)
                        .OrderBy(s => s.OrderNo)
                        .ToList();
                }
                else
                {
                    list = ef.HgMark.Where(s => s.MarkGroup == markGroup && s.IsSystem == false)
                        .OrderBy(s => s.OrderNo)
                        .ToList();
                }
            }
            return list;
        }

        /// <summary>
        /// 获取产品标签
        /// </summary>
        /// <param name="relationId"></param>
        /// <returns></returns>
        public static List<HgMarkRelation> GetMarkByProductId(int relationId)
        {
            List<HgMarkRelation> list = new List<HgMarkRelation>();
            using (EntityFrameworkContainer ef = new EntityFrameworkContainer())
            {
                // Returns links for this RelationId across all mark groups.
                list = ef.HgMarkRelation.Where(s => s.RelationId == relationId).ToList();
            }
            return list;
        }

        /// <summary>
        /// 删除数据
        /// </summary>
        /// <param name="markId"></param>
        /// <returns></returns>
        public static OperateResult DeleteData(int markId)
        {
            OperateResult result = new OperateResult { };
            try
            {
                using (EntityFrameworkContainer ef = new EntityFrameworkContainer())
                {
                    // Only the HgMark row is targeted; this statement does not touch
                    // HgMarkRelation rows referring to it.
                    string sqlText = "DELETE FROM HgMark WHERE MarkId=" + markId;
                    ef.Database.ExecuteSqlCommand(sqlText);
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// Only adds links and never removes any. For each relation id and each non-blank mark id,
        /// a link is created unless one already exists in MarkGroup. Example: RelationIds "10,11,"
        /// and markIds "3", with an existing (10,3) link, adds only (11,3).
        /// </summary>
        public static OperateResult UpdateMark(string RelationIds, string markIds, string MarkGroup = "Lesson")
        {
            OperateResult result = new OperateResult
            {
            };
            try
            {
                using (EntityFrameworkContainer ef = new EntityFrameworkContainer())
                {
                    // An empty id between commas, or a null RelationIds, throws before
                    // SaveChanges, so nothing is written.
                    RelationIds = RelationIds.TrimEnd(',');
                    string[] ids = RelationIds.Split(',');
                    for (int i = 0; i < ids.Length; i++)
                    {
                        string[] arr = markIds.Split(',');
                        foreach (var item in arr)
                        {
                            if (!string.IsNullOrWhiteSpace(item))
                            {
                                List<SqlParameter> parameters = new List<SqlParameter>();
                                // The lookup covers all relation ids and is rebuilt with a fresh
                                // parameter list each time, so parameter names never clash. Only
                                // matches for the current id are counted below.
                                string sqlText = string.Format(@"SELECT * FROM HgMarkRelation WHERE MarkGroup=@MarkGroup AND MarkId=@MarkId AND RelationId IN({0})", MarkRelationBiz.BuildInParameters(RelationIds, "RelationId", parameters));
                                parameters.Add(new SqlParameter("@MarkGroup", MarkGroup ?? ""));
                                parameters.Add(new SqlParameter("@MarkId", item));
                                var list = ef.Database.SqlQuery<HgMarkRelation>(sqlText, parameters.ToArray()).ToList();

                                int iD = Convert.ToInt32(ids[i]);
                                int cont = list.Count(s => s.RelationId == iD);
                                if (cont == 0)
                                {
                                    HgMarkRelation info = new HgMarkRelation();
                                    info.RelationId = iD;
                                    info.MarkId = Convert.ToInt32(item);
                                    info.MarkGroup = MarkGroup;
                                    // New links are only tracked until the single SaveChanges, so
                                    // the raw query above does not see them. A mark id repeated in
                                    // markIds is therefore added once per occurrence.
                                    ef.HgMarkRelation.Add(info);
                                }
                            }
                        }

                    }
                    // One SaveChanges stores all additions together; an exception anywhere before
                    // it leaves the table unchanged.
                    ef.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// The argument is a MarkRelationId, so this deletes exactly that one link through
        /// MarkRelationBiz.
        /// </summary>
        public static OperateResult DeleteProductMark(int markRelationId)
        {
            OperateResult result = MarkRelationBiz.DeleteMarkRelation(markRelationId);
            return result;
        }
    }
}
