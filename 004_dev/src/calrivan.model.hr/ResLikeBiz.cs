/*
 * Stores likes and counts them: AddLike refuses a repeat like from the same user on the same
 * target and type, and GetLikeCount counts only rows whose LikeState flag is set.
 */
using System;
using System.Linq;
using calrivan.tools;
using calrivan.entity.hr;

namespace calrivan.model.hr
{
    /// <summary>
    /// 用户点赞
    /// </summary>
    public class ResLikeBiz
    {
        /// <summary>
        /// 添加点赞记录，登录用户对同一资源只能赞一次
        /// </summary>
        /// <param name="model">点赞对象</param>
        /// <returns></returns>
        public static OperateResult AddLike(ResLike model)
        {
            OperateResult result = new OperateResult();
            try
            {
                using (var db = new EntityHrContainer())
                {
                    // A LikeUserId of 0 bypasses the check, so such likes are always inserted; any
                    // other id with an existing row for the same RelatId and LikeType returns an
                    // error without saving.
                    if (model.LikeUserId != 0 && db.ResLike.Any(w => w.LikeUserId == model.LikeUserId && w.RelatId == model.RelatId && w.LikeType == model.LikeType))
                    {
                        result.HasError = true;
                        result.Message = "您已经赞过了！";
                        return result;
                    }
                    db.ResLike.Add(model);
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from SaveChanges, becomes an error result instead
                // of propagating.
                result = ex.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// 点赞数量
        /// </summary>
        /// <param name="relatID">关联ID</param>
        /// <param name="likeType">点赞类型</param>
        /// <returns></returns>
        public static int GetLikeCount(int relatID, string likeType)
        {
            using (var db = new EntityHrContainer())
            {
                // Rows with LikeState false are stored but not counted.
                return db.ResLike.Count(w => w.RelatId == relatID && w.LikeType == likeType && w.LikeState);
            }
        }
    }
}
