/*
 * Inserts, counts and deletes read records for a related id and a read type, and each call works
 * on its own EntityHrContainer. Unlike favorites, read records carry no state flag, so each
 * AddResRead adds a new row and GetReadCount counts every stored row, repeats included.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calrivan.tools;
using calrivan.entity.hr;
using Newtonsoft.Json;

namespace calrivan.model.hr
{
	/// <summary>
	/// 用户阅读
	/// </summary>
    public class ResReadBiz
    {
        /// <summary>
        /// 添加一个新的阅读记录
        /// </summary>
        /// <param name="model">阅读对象</param>
        /// <returns>是否执行成功</returns>
        public static OperateResult AddResRead(ResRead model)
        {
            OperateResult result = new OperateResult();
            try
            {
                using (var db = new EntityHrContainer())
                {
                    // There is no check for an existing record, so each call adds a row. A failed
                    // insert comes back as the OperateResult produced by ToOperateResult.
                    db.ResRead.Add(model);
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }

            return result;
        }

        public static calrivan.entity.hr.ResRead GetResFavoriteFind(int id)
        {
            using (var db = new EntityHrContainer())
            {
                // This looks up a read record by primary key and returns null when no row has that
                // key.
                return db.ResRead.Find(id);
            }
        }

        /// <summary>
        /// 阅读记录数量
        /// </summary>
        /// <param name="relatID">关联ID</param>
        /// <param name="ReadType">阅读类型</param>
        /// <returns></returns>
        public static int GetReadCount(int relatID, string ReadType)
        {
            using (var db = new EntityHrContainer())
            {

                // Every row with this id and type is counted. For example, three stored reads of
                // item 5 with one read type return 3.
                List<calrivan.entity.hr.ResRead> data = db.ResRead.Where(w => w.RelatId == relatID && w.ReadType == ReadType).ToList();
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
        /// 删除阅读记录
        /// </summary>
        /// <param name="ReadID">阅读记录ID</param>
        /// <returns>是否执行成功</returns>
        public static OperateResult DeleteRead(int ReadID = 0, ResRead model = null)
        {
            OperateResult result = new OperateResult();
            try
            {
                using (var db = new EntityHrContainer())
                {
                    // With no model, the row is found by ReadID, and a missing row ends in the
                    // catch. A model that is passed in is attached first so that Remove can delete
                    // it by key.
                    if (model == null)
                    {
                        model = db.ResRead.Find(ReadID);
                    }
                    else
                    {
                        db.ResRead.Attach(model);
                    }
                    db.ResRead.Remove(model);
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
