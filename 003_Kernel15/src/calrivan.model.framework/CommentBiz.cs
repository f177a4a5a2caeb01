/*
 * Reads and writes comments attached to another record, identified by a comment type, a relation
 * id and an optional type code. Reads join each comment to its author's user row and return the
 * rows with the highest CommentId first. Writes stamp the new comment with the current user, the
 * current time and the requesting client's address. Failures on write come back in an
 * OperateResult instead of as an exception.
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
    public static class CommentBiz
    {
        /// <summary>
        /// 根据关联ID获取评论
        /// </summary>
        /// <param name="commentType"></param>
        /// <param name="relationId"></param>
        /// <param name="typeCode"></param>
        /// <returns></returns>
        public static List<CommentViewEntity> GetCommentListByRelationId(string commentType, int relationId, string typeCode = "")
        {
            using (EntityFrameworkContainer ef = new EntityFrameworkContainer())
            {
                StringBuilder sb = new StringBuilder();
                // HgUser is LEFT JOINed, so a comment whose UserId has no user row is still
                // returned, with null user columns.
                sb.AppendLine("SELECT HgComment.*,HgUser.RealName,HgUser.UserCode,HgUser.LoginName");
                sb.AppendLine(" FROM HgComment");
                sb.AppendLine(" LEFT JOIN HgUser ON HgComment.UserId=HgUser.UserId");
                // relationId is an int, so it is written into the text as a number; the string
                // inputs are passed as parameters.
                sb.AppendLine(" WHERE HgComment.CommentType=@commentType AND HgComment.RelationId=" + relationId);
                // A null typeCode is not equal to "", so it still adds this filter. The parameter
                // below turns it into "", so only comments with an empty-string TypeCode then
                // match.
                if (typeCode != "") sb.AppendLine(" AND HgComment.TypeCode=@typeCode");
                sb.AppendLine(" ORDER BY HgComment.CommentId DESC");

                // @typeCode is always supplied, even when the text does not reference it. ToList
                // runs the query inside the using block, before the context is disposed.
                return ef.Database.SqlQuery<CommentViewEntity>(sb.ToString()
                    , new SqlParameter("@commentType", commentType ?? "")
                    , new SqlParameter("@typeCode", typeCode ?? "")
                    ).ToList();
            }
        }

        /// <summary>
        /// 保存关联评论
        /// </summary>
        /// <param name="commentType"></param>
        /// <param name="relationId"></param>
        /// <param name="context"></param>
        /// <param name="operatorUser"></param>
        /// <returns></returns>
        public static OperateResult SaveRelationComment(string commentType, int relationId, string context, string typeCode, UserState operatorUser)
        {
            // Stays the default result on success; the id of the new comment is not put into it.
            OperateResult result = new OperateResult
            {
            };
            // Reading operatorUser.User and the request address both happen inside the try, so a
            // null operatorUser or a database error comes back as an error result.
            try
            {
                using (EntityFrameworkContainer ef = new EntityFrameworkContainer())
                {
                    HgComment newInfo = new HgComment();
                    newInfo.CommentType = commentType;
                    newInfo.Context = context;
                    newInfo.CreateTime = DateTime.Now;
                    newInfo.Creator = operatorUser.User.RealName;
                    newInfo.IPAddress = WebSite.CurrentHttpContext.Request.UserHostAddress;
                    newInfo.RelationId = relationId;
                    newInfo.UserId = operatorUser.User.UserId;
                    newInfo.TypeCode = typeCode;
                    ef.HgComment.Add(newInfo);
                    // The row is written at once; nothing else is pending in this context.
                    ef.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }
    }
}
