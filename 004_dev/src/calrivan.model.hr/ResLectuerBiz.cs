/*
 * Reads and writes lecturer records through EntityHrContainer: a paged list built from a raw SQL
 * join, lookup by key, random selection, photo path resolution, insert-or-update, delete, and a
 * check that a lecturer code is unused. Each method opens its own context and disposes it before
 * returning, so no state is kept between calls. The edit and delete methods record an operation
 * log entry and hand back an OperateResult instead of a return value.
 */
using calrivan.control;
using calrivan.entity.framework;
using calrivan.entity.hr;
using calrivan.entity.hr.ViewEntity;
using calrivan.model.framework;
using calrivan.tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;

namespace calrivan.model.hr
{
	/// <summary>
	/// HR-讲师信息
	/// </summary>
	public class ResLectuerBiz
	{
		/// <summary>
		///  根据查询条件返回分页列表数据
		/// </summary>
		/// <param name="filter">讲师过滤查询条件</param>
		/// <param name="pageIndex">页码</param>
		/// <returns></returns>
		public static PagedList<ProLectureEntity> GetResLectureViewByPaging(ICollection<SQLQuery> filter, int pageIndex, int pageSize = 10)
		{
			using (var db = new EntityHrContainer())
			{
				var sqlWhere = new StringBuilder();
				// Inner joins mean a lecturer whose creator user or catalog row is missing never
				// appears in the list.
				sqlWhere.AppendLine("SELECT ResLectuer.*,HgUser.RealName,CatalogName,CatalogIdPath from ResLectuer join HgUser on ResLectuer.Creator=HgUser.UserId  join HgCatalog on ResLectuer.CatalogId=HgCatalog.CatalogId");
				if (filter != null)
				{
					// The first condition is prefixed with WHERE and every later one with AND,
					// each added by its string form; a null or empty filter leaves the query
					// without a WHERE clause.
					var first = true;
					foreach (SQLQuery condition in filter)
					{
						if (first) sqlWhere.Append(" WHERE ").Append(condition);
						else sqlWhere.Append(" AND ").Append(condition);
						first = false;
					}
				}
				// Ordering is passed separately so ProcedurePager can apply it while paging;
				// newest records come first.
				string orderBy = "CreateTime desc";

				return db.Database.ProcedurePager<ProLectureEntity>(sqlWhere.ToString(), orderBy, pageIndex, pageSize);
			}
		}
		/// <summary>
		/// 根据主键获取记录
		/// </summary>
		/// <param name="id">记录对应编号</param>
		/// <returns>讲师</returns>
		public static ResLectuer GetResLectuerById(long id)
		{
			using (var db = new EntityHrContainer())
			{
				// Returns null when no lecturer has this key.
				return db.ResLectuer.Find(id);
			}
		}

		/// <summary>
		///  随机获取讲师
		/// </summary>
		/// <returns></returns>
		public static List<ResLectuer> GetResLectuerTopRandom(int nums)
		{
			using (var db = new EntityHrContainer())
			{
				// Ordering by newid() shuffles the rows on each call, so nums = 5 yields up to
				// five lecturers in a different order every time.
				string strsql = "select top " + nums + " * from ResLectuer order by newid() ";

				return db.Database.SqlQuery<ResLectuer>(strsql).ToList();
			}
		}
		/// <summary>
		///  获取图片
		/// </summary>
		/// <returns></returns>
		public static string GetImage( long protrainid, string photoName = "RsPro_200.jpg")
		{
			if (string.IsNullOrEmpty(photoName)) photoName = "RsPro_200.jpg";
			// For enterprise code E1 and id 12 this gives
			// "UploadFiles/E1/ResLectuerImg/12/RsPro_200.jpg".
			photoName = string.Format("UploadFiles/{0}/ResLectuerImg/{1}", WebSite.CurrentEnterpriseCode, protrainid) +
						 "/" + photoName;
			// The relative path is checked against the site's physical root; if the file is
			// absent, the shared default image is returned instead.
			if (!FileOperate.IsExistFile(Path.Combine(WebSite.WebPhysicalPath, photoName)))
			{
				photoName = "Content/DefaultImg/RsLecture_200.jpg";
			}
			return photoName;
		}
		#region 编辑讲师


		/// <summary>
		///  提交编辑讲师信息(需要当前操作用户信息)
		/// </summary>
		/// <param name="resLectuer">讲师信息</param>
		/// <param name="photoType">预览图类型</param>
		/// <param name="userOperator">用户状态信息</param>
		/// <returns></returns>
		public static OperateResult OpeateResLectuer(ResLectuer resLectuer, Photoinfo photoType, UserState userOperator)
		{
			var opResult = new OperateResult();
			try
			{
				using (var db = new EntityHrContainer())
				{
					// A CatalogId of 0 means no catalog was chosen, so the record goes under the
					// root catalog for lecturers.
					if (resLectuer.CatalogId == 0)
					{
						HgCatalog hgCatalog = CatalogBiz.GetRootCatalog("lectuer");
						resLectuer.CatalogId = hgCatalog.CatalogId;
					}

					// LectuerId 0 marks a new record; Creator and CreateTime are set only here.
					if (resLectuer.LectuerId == 0)
					{
						resLectuer.CreateTime = DateTime.Now;
						resLectuer.Creator = userOperator.User.UserId;
						db.ResLectuer.Add(resLectuer);
					}
					else
					{
						// The detached entity is attached as modified, so every column is updated
						// except Creator and CreateTime, which keep their stored values.
						var entry = db.Entry(resLectuer);
						entry.State = System.Data.Entity.EntityState.Modified;
						entry.Property(s => s.Creator).IsModified = false;//禁止修改属性
                        entry.Property(s => s.CreateTime).IsModified = false;
					}

					// Saving first gives a new record its generated LectuerId, which the log text,
					// photo folder and returned id all use.
					db.SaveChanges();
					var permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
					OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "编辑ResLectuer信息：" + resLectuer.LectuerId,
						 permission == null ? "" : permission.PermissionCode, resLectuer.LectuerId.ToString(), "ResLectuer");
				}
				// A photo is saved only when a source image was supplied and it is not one of the
				// default images.
				if (!string.IsNullOrEmpty(photoType.SourceImageUrl) && !photoType.SourceImageUrl.Contains("DefaultImg"))
				{
					// PhotoFolder is a format string: {0} takes the enterprise code and {1} the
					// lecturer id.
					photoType.PhotoFolder = string.Format(photoType.PhotoFolder, WebSite.CurrentEnterpriseCode, resLectuer.LectuerId);
					PhotoBiz.SaveObjectPhoto(photoType.PhotoTypeName, photoType.PhotoFolder, photoType.HidSourceImage, photoType.SourceImageUrl, photoType.PhotoRate, photoType.PointX, photoType.PointY, (int)photoType.SelectedWidth, (int)photoType.SelectedHeight);
				}
				opResult.MapData.Add("id", resLectuer.LectuerId);
			}
			catch (System.Data.Entity.Validation.DbEntityValidationException ex)
			{
				opResult = ex.ToOperateResult();
			}
			return opResult;
		}


		#endregion
		/// <summary>
		/// 根据编号删除讲师信息
		/// </summary>
		/// <param name="id">编号</param>
		/// <param name="userOperator">操作员信息</param>
		/// <returns>Result.HasError为true时为有错误</returns>
		public static OperateResult DelResLectuerById(int id, UserState userOperator)
		{
			var opResult = new OperateResult();
			try
			{
				using (var db = new EntityHrContainer())
				{
					ResLectuer resLectuer = db.ResLectuer.Find((long)id);
					if (resLectuer == null)
					{
						opResult.HasError = true;
						opResult.Message = string.Format("未找到记录，或该记录已删除！", id);
						return opResult;
					}
					// Remove only marks the row; it is deleted by SaveChanges after the log entry
					// is written, and a failure there is turned into the returned result.
					db.ResLectuer.Remove(resLectuer);
					var permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
					OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "删除信息：" + resLectuer.LectuerId,
						permission == null ? "" : permission.PermissionCode, resLectuer.LectuerId.ToString(), "ResLectuer");
					db.SaveChanges();
				}
			}
			catch (Exception ex)
			{
				opResult = ex.ToOperateResult();
			}
			return opResult;
		}

		/// <summary>
		/// Sets HasError when another lecturer already uses Code; qid is the id of the record being
		/// edited, so its own code is not counted, and an empty code never conflicts.
		/// </summary>
		public static OperateResult ExitRsProCodeByCode(string Code, long qid)
		{
			var opResult = new OperateResult();
			if (string.IsNullOrEmpty(Code))
			{
				opResult.HasError = false;
				return opResult;
			}
			try
			{
				using (var db = new EntityHrContainer()) {
					ResLectuer tains = null;
					// qid 0 means a new record, so any lecturer with this code is a conflict.
					if (qid == 0)
						tains = db.ResLectuer.Where(p => p.LectuerCode == Code).FirstOrDefault();
					else
						tains = db.ResLectuer.Where(p => p.LectuerCode == Code && p.LectuerId != qid).FirstOrDefault();

					if (tains == null)
					{
						opResult.HasError = false;
					}
					else
					{
						opResult.HasError = true;
					}

				}
			}
			catch (Exception ex)
			{
				opResult = ex.ToOperateResult();
			}
			return opResult;
		}
	}
}
