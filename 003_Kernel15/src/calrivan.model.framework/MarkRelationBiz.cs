/*
 * Manages HgMarkRelation rows, which link an HgMark tag to another record by RelationId within a
 * mark group. Reads join each link to its tag for key, title and colour. Deletes remove links
 * either by their own id or by relation, optionally keeping a given set of tags. BuildInParameters
 * turns a comma-separated string into named SqlParameters so IN clauses stay parameterized, and
 * MarkSettingBiz reuses it.
 */
using calrivan.entity.framework;
using calrivan.tools;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace calrivan.model.framework
{
    public class MarkRelationBiz
    {
        /// <summary>
        /// 获取对象组标签
        /// </summary>
        /// <param name="markGroup"></param>
        /// <returns></returns>
        public static List<MarkRelationViewEntity> GetRelationMark(string markGroup, string relationId)
        {
            List<MarkRelationViewEntity> list = new List<MarkRelationViewEntity>();
            // The read methods have no try/catch, so database errors reach the caller as
            // exceptions.
            using (EntityFrameworkContainer ef = new EntityFrameworkContainer())
            {
                StringBuilder sb = new StringBuilder();
                // The INNER JOIN drops links whose MarkId has no HgMark row.
                sb.AppendLine("SELECT HgMarkRelation.*,HgMark.MarkKey,HgMark.MarkTitle,HgMark.MarkColor FROM HgMarkRelation");
                sb.AppendLine("INNER JOIN HgMark ON HgMark.MarkId=HgMarkRelation.MarkId");
                sb.AppendLine("WHERE HgMarkRelation.MarkGroup=@markGroup AND HgMarkRelation.RelationId=@relationId");

                list = ef.Database.SqlQuery<MarkRelationViewEntity>(sb.ToString()
                    , new SqlParameter("@markGroup", markGroup ?? "")
                    , new SqlParameter("@relationId", (object)relationId ?? DBNull.Value)
                    ).ToList();
            }
            return list;
        }

        /// <summary>
        /// 获取对象组标签
        /// </summary>
        /// <param name="markGroup"></param>
        /// <returns></returns>
        public static List<MarkRelationViewEntity> GetRelationMarkByRelationIds(string markGroup, string relationIds)
        {
            // Removing trailing commas first keeps "1,2,3," from producing an empty fourth
            // parameter. A null relationIds throws NullReferenceException here.
            relationIds = relationIds.TrimEnd(',');
            List<MarkRelationViewEntity> list = new List<MarkRelationViewEntity>();
            using (EntityFrameworkContainer ef = new EntityFrameworkContainer())
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("SELECT HgMarkRelation.*,HgMark.MarkKey,HgMark.MarkTitle,HgMark.MarkColor FROM HgMarkRelation");
                sb.AppendLine("INNER JOIN HgMark ON HgMark.MarkId=HgMarkRelation.MarkId");
                // Example: "1,2,3" expands to IN (@relationId0,@relationId1,@relationId2), each
                // bound to one trimmed value.
                sb.AppendLine("WHERE HgMarkRelation.MarkGroup=@markGroup AND HgMarkRelation.RelationId IN (" + BuildInParameters(relationIds, "relationId", parameters) + ")");
                // Added after the IN parameters; the order in the list does not matter because
                // parameters are bound by name.
                parameters.Add(new SqlParameter("@markGroup", markGroup ?? ""));

                list = ef.Database.SqlQuery<MarkRelationViewEntity>(sb.ToString(), parameters.ToArray()).ToList();
            }
            return list;
        }

        public static OperateResult DeleteMarkRelation(int markRelationId)
        {
            OperateResult result = new OperateResult
            {
            };
            try
            {
                using (EntityFrameworkContainer ef = new EntityFrameworkContainer())
                {
                    // The int id is concatenated as a number. The affected row count is ignored,
                    // so deleting a missing id still returns a success result.
                    string sqlText = "DELETE FROM HgMarkRelation WHERE MarkRelationId=" + markRelationId;
                    ef.Database.ExecuteSqlCommand(sqlText);
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }

        public static OperateResult DeleteMarkRelation(string relationId, string markId)
        {
            OperateResult result = new OperateResult
            {
            };
            try
            {
                using (EntityFrameworkContainer ef = new EntityFrameworkContainer())
                {
                    List<SqlParameter> parameters = new List<SqlParameter>();
                    string sqlText = "";
                    // An empty markId removes every link of this relation, whatever its MarkGroup,
                    // because MarkGroup is not filtered.
                    if (markId == "")
                    {
                        sqlText = "DELETE FROM HgMarkRelation WHERE RelationId=@relationId";
                    }
                    else
                    {
                        // Otherwise markId lists the tags to keep: "3,5" deletes all links of the
                        // relation except those to marks 3 and 5. A null markId also lands here
                        // and becomes one "" parameter.
                        sqlText = "DELETE FROM HgMarkRelation WHERE RelationId=@relationId And MarkId NOT IN(" + BuildInParameters(markId, "markId", parameters) + ")";
                    }
                    parameters.Add(new SqlParameter("@relationId", (object)relationId ?? DBNull.Value));

                    ef.Database.ExecuteSqlCommand(sqlText, parameters.ToArray());
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// 将逗号分隔的值转换为参数列表
        /// </summary>
        /// <param name="values"></param>
        /// <param name="prefix"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        internal static string BuildInParameters(string values, string prefix, List<SqlParameter> parameters)
        {
            // Null is treated as "", which still yields one item and so one parameter bound to "".
            string[] items = (values ?? "").Split(',');
            List<string> names = new List<string>();
            for (int i = 0; i < items.Length; i++)
            {
                // Names are prefix plus index, so two calls filling the same parameter list need
                // different prefixes to avoid duplicate names.
                string name = "@" + prefix + i;
                names.Add(name);
                // Values are bound as trimmed strings even when the column is numeric; empty items
                // between commas are kept.
                parameters.Add(new SqlParameter(name, items[i].Trim()));
            }
            // Example: "4, 7" with prefix markId returns "@markId0,@markId1" and appends
            // parameters holding "4" and "7".
            return string.Join(",", names);
        }
    }
}
