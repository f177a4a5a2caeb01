/*
 * Keeps per-user favorite records and counts the active ones. Each record is keyed by user id,
 * related id and a type string, and carries a boolean FavoriteState. AddResFavorite first calls
 * ExistsFavorite, which flips the state of a matching record. Only when no record matches is the
 * model inserted, and the method then returns GetFavoriteCount for the same related id and type.
 * The two UpResFavoriteState overloads set the state to a given value, one by primary key and one
 * by the three-part key, and DeleteFavorite removes a record. Each method opens and disposes its
 * own EntityHrContainer, so no context is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calrivan.tools;
using calrivan.entity.hr;
using System.Data.Entity.Validation;
using Newtonsoft.Json;
using System.Data;
using System.Data.Entity;

namespace calrivan.model.hr
{
	/// <summary>
	/// 用户关注
	/// </summary>
    public class ResFavoriteBiz
    {
        /// <summary>
        /// 是否存在过记录
        /// </summary>
        /// <param name="FavoriteUserId"></param>
        /// <param name="RelatId"></param>
        /// <param name="FavoriteType"></param>
        /// <returns></returns>
        public static bool ExistsFavorite(int FavoriteUserId, int RelatId, string FavoriteType)
        {
            using (var db = new EntityHrContainer())
            {

                // A match is not only reported but also toggled and saved, so a record with
                // FavoriteState true becomes false, and calling this twice restores the first
                // state. If several rows share the key, only the first one returned is changed.
                ResFavorite data = db.ResFavorite.Where(w => w.FavoriteUserId == FavoriteUserId && w.RelatId == RelatId && w.FavoriteType == FavoriteType).FirstOrDefault();
                if (data != null)
                {
                    data.FavoriteState = !data.FavoriteState;

                    var entry = db.Entry(data);
                    // Marking the entry Modified makes SaveChanges write an UPDATE for the tracked
                    // row, and the explicit property flag keeps FavoriteState in that update.
                    entry.State = EntityState.Modified;
                    entry.Property(s => s.FavoriteState).IsModified = true;
                    db.SaveChanges();
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// 添加一个新的关注记录
        /// </summary>
        /// <param name="model">关注对象</param>
        /// <returns>关注记录数量</returns>
        public static int AddResFavorite(ResFavorite model)
        {
            OperateResult result = new OperateResult();
            try
            {
                using (var db = new EntityHrContainer())
                {
                    // ExistsFavorite runs in its own context and has already saved the toggle, so
                    // for an existing key nothing is added here. For example, a record in state
                    // true becomes false, and the count returned below drops by one.
                    if (!ExistsFavorite(model.FavoriteUserId, model.RelatId, model.FavoriteType))
                    {
                        db.ResFavorite.Add(model);
                        db.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the check or the insert are turned into an OperateResult by
                // ToOperateResult, and the count below is still computed from whatever the table
                // holds.
                result = ex.ToOperateResult();
            }

            // The count is read in a fresh context, so it reflects the toggle or insert above. A
            // newly added model is counted only if its FavoriteState was true.
            return GetFavoriteCount(model.RelatId, model.FavoriteType);
        }

        public static calrivan.entity.hr.ResFavorite GetResFavoriteFind(int id)
        {
            using (var db = new EntityHrContainer())
            {
                // Find returns null when no row has this key. The entity is handed back after its
                // context has been disposed.
                return db.ResFavorite.Find(id);
            }
        }

        /// <summary>
        /// 更新关注状态
        /// </summary>
        /// <param name="ID">关注记录ID</param>
        /// <param name="state">关注状态</param>
        /// <returns>是否执行成功</returns>
        public static OperateResult UpResFavoriteState(int ID, bool state)
        {
            OperateResult result = new OperateResult();
            try
            {
                using (var db = new EntityHrContainer())
                {


                    // An ID with no row changes nothing and still returns the new OperateResult
                    // created above.
                    ResFavorite data = db.ResFavorite.Find(ID);
                    if (data != null)
                    {
                        data.FavoriteState = state;

                        var entry = db.Entry(data);
                        entry.State = EntityState.Modified;
                        entry.Property(s => s.FavoriteState).IsModified = true;
                        db.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }

            return result;
        }

        /// <summary>
        /// 更新关注状态
        /// </summary>
        /// <param name="relatID">关联ID</param>
        /// <param name="UserId">用户ID</param>
        /// <param name="FavoriteType">关注类型</param>
        /// <param name="state">关注状态</param>
        /// <returns>是否执行成功</returns>
        public static OperateResult UpResFavoriteState(int relatID, int UserId, string FavoriteType, bool state)
        {
            OperateResult result = new OperateResult();
            try
            {
                using (var db = new EntityHrContainer())
                {


                    // This uses the same three-part key as ExistsFavorite, but it sets the given
                    // state instead of toggling it, so repeated calls with the same state leave
                    // the row unchanged.
                    ResFavorite data = db.ResFavorite.Where(w => w.FavoriteType == FavoriteType && w.RelatId == relatID && w.FavoriteUserId == UserId).FirstOrDefault();
                    if (data != null)
                    {
                        data.FavoriteState = state;

                        var entry = db.Entry(data);
                        entry.State = EntityState.Modified;
                        entry.Property(s => s.FavoriteState).IsModified = true;
                        db.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }

            return result;
        }

        /// <summary>
        /// 关注记录数量
        /// </summary>
        /// <param name="relatID">关联ID</param>
        /// <param name="FavoriteType">关注类型</param>
        /// <returns></returns>
        public static int GetFavoriteCount(int relatID, string FavoriteType)
        {
            using (var db = new EntityHrContainer())
            {

                // Only active favorites (FavoriteState true) are counted. The filter runs in the
                // database and the matching rows are loaded before they are counted, so no match
                // gives 0.
                List<ResFavorite> data = db.ResFavorite.Where(w => w.RelatId == relatID && w.FavoriteType == FavoriteType && w.FavoriteState == true).ToList();
                if (data != null)
                {
                    return data.Count;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// 删除关注记录
        /// </summary>
        /// <param name="FavoriteID">关注记录ID</param>
        /// <returns>是否执行成功</returns>
        public static OperateResult DeleteFavorite(int FavoriteID = 0, ResFavorite model = null)
        {
            OperateResult result = new OperateResult();
            try
            {
                using (var db = new EntityHrContainer())
                {
                    // With no model, the row is looked up by FavoriteID. If that ID has no row,
                    // Find gives null, which Remove rejects, and the catch turns that into the
                    // result. A model that is passed in is attached so the context tracks it by
                    // its key before it is removed.
                    if (model == null)
                    {
                        model = db.ResFavorite.Find(FavoriteID);
                    }
                    else
                    {
                        db.ResFavorite.Attach(model);
                    }
                    db.ResFavorite.Remove(model);
                    db.SaveChanges();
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
