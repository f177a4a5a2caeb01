/*
 * Manages a tree of catalog rows grouped by a type code and stored through an Entity Framework
 * context. Each row keeps its parent id, its depth (LevelNum), a HasChild flag and a
 * slash-terminated path of ancestor ids (CatalogIdPath) such as "1/5/12/"; saving, moving,
 * deleting and path-based creation keep these four values in step. Every method opens its own
 * context and disposes it before returning. Save and delete catch exceptions into an OperateResult
 * rather than throwing, and write an operate-log row in the same SaveChanges as the change.
 * FillCatalogToSelectList reads one type and walks it recursively into indented dropdown items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using calrivan.entity.framework;
using calrivan.tools;
using System.Linq.Expressions;
using System.Web.Mvc;
namespace calrivan.model.framework{
	/// <summary>
	/// Holds only static methods and no fields, so the methods share state only through the
	/// database.
	/// </summary>
	public class CatalogBiz
	{
		/// <summary>
			/// 查询目录对应的数据
			/// </summary>
			/// <param name="catalogType">目录类型</param>
			/// <param name="searchEntry">查询条件 如果为空则为全部查询</param>
			/// <returns></returns>
			public static List<HgCatalog> GetCatalogView(string catalogType, Expression<Func<HgCatalog, bool>> searchEntry)
			{
			
					using (EntityFrameworkContainer context = new EntityFrameworkContainer())
					{
						// Keeps only rows of the given type, ordered by OrderNo; a null
						// searchEntry leaves that whole set.
						var queryable = context.HgCatalog.OrderBy(c => c.OrderNo).Where(c => c.TypeCode == catalogType).AsQueryable();
						if (searchEntry != null) queryable = queryable.Where(searchEntry);
	
						// ToList runs the query while the context is still open, so the caller
						// gets materialized rows.
						return queryable.ToList();
					}
			
			}
	
			/// <summary>
			/// 保存目录对象
			/// </summary>
			/// <param name="catalog"></param>
			/// <returns></returns>
			public static OperateResult SaveCatalogObject(HgCatalog catalog, UserState userOperator)
			{
				OperateResult result = new OperateResult();
				// Any exception inside is turned into the returned result by ToOperateResult.
				try
				{
					using (EntityFrameworkContainer context = new EntityFrameworkContainer())
					{
						// A blank name is reported as a field error and returns at the next check,
						// so a missing type code is not reported in the same call.
						if (string.IsNullOrWhiteSpace(catalog.CatalogName))
						{
							result.HasError = true;
							result.PutValue("CatalogName", "目录名称不允许为空");
						}
						#region 增加时进行判断并把上级目录的LevelNum数加1 修改时同步其下级对应的LevelNum
	
						if (result.HasError) return result;
						if (string.IsNullOrWhiteSpace(catalog.TypeCode))
						{
							result.HasError = true;
							result.Message = "目录分类类型丢失";
							return result;
						}
						// A CatalogId of 0 marks a new catalog; any other value is an edit.
						if (catalog.CatalogId == 0)//新增
						{
							HgCatalog parent = null;
							// A parent id below 1 places the catalog under its type's root, the
							// row whose ParentCatalogId is 0.
							if (catalog.ParentCatalogId < 1)//为根目录
							{
								parent = GetRootCatalog(catalog.TypeCode);
								catalog.ParentCatalogId = parent.CatalogId;
							}
							else
							{
								parent = context.HgCatalog.Find(catalog.ParentCatalogId);
							}
							// Depth is one below the parent: a parent at LevelNum 2 gives 3.
							catalog.LevelNum = parent.LevelNum + 1;
							catalog.CreateTime = DateTime.Now;
							catalog.Creator = userOperator.User.RealName;
							parent.HasChild = true;
							context.HgCatalog.Add(catalog);
							// This first save makes the database assign CatalogId, which the path
							// needs; the path is then written by the later SaveChanges while the
							// entity is still tracked.
							context.SaveChanges();
							// With parent path "1/5/" and new id 12 the path becomes "1/5/12/".
							catalog.CatalogIdPath = parent.CatalogIdPath + catalog.CatalogId.ToString() + "/";
						}
						else//修改
						{
							// Read through a separate context, so this holds the stored values
							// rather than the edited ones.
							HgCatalog oldCatalog = GetCatalogById(catalog.CatalogId);
							//修改前后父级目录不相同时需要同步影响的目录
							if (oldCatalog.ParentCatalogId != catalog.ParentCatalogId)
							{
								//进行目录限制验证
								if (catalog.ParentCatalogId == 0)
								{
									// Moving a catalog to parent id 0, which would make it a root,
									// is rejected.
									result.HasError = true;
									result.PutValue("ParentCatalogId", "请正确设置上级目录");
									return result;
								}
								var parentNew = context.HgCatalog.Find(catalog.ParentCatalogId);
								// If the new parent's path starts with the old path, the new
								// parent is this catalog or one of its descendants: old "1/5/"
								// against new parent "1/5/12/" is refused. The trailing slash
								// stops "1/5/" from matching "1/50/".
								if (parentNew.CatalogIdPath.Trim().StartsWith(oldCatalog.CatalogIdPath.Trim()))
								{//进行路径判断如果父级目录是当前目录或是当前目录下的子目录则抛出异常
									result.HasError = true;
									result.PutValue("ParentCatalogId", "上级目录不允许同时是当前目录的下级目录");
									result.Message = "上级目录不允许同时是当前目录的下级目录";
									return result;
								}
								parentNew.HasChild = true;
								catalog.LevelNum = parentNew.LevelNum + 1;
								catalog.CatalogIdPath = parentNew.CatalogIdPath + catalog.CatalogId.ToString() + "/";
								//根据原先的父亲目录进行判断是否存在子目录如果不存在进行HasChild处理
								int count = context.HgCatalog.Where(d => d.ParentCatalogId == oldCatalog.ParentCatalogId && d.CatalogId != oldCatalog.CatalogId).Count();
								// No other child under the old parent means its HasChild flag must
								// be cleared.
								if (count == 0)
								{
									HgCatalog parentOld = context.HgCatalog.Find(oldCatalog.ParentCatalogId);
									parentOld.HasChild = false;
								}
								// Descendants' paths and levels only need rewriting when the moved
								// catalog had children.
								if (oldCatalog.HasChild)//需要同步更改影响的内容
								{
									// Selected by the old path prefix, which the database still
									// holds because the move is not yet saved.
									var allChild = context.HgCatalog.Where(d => d.CatalogIdPath.Trim().StartsWith(oldCatalog.CatalogIdPath.Trim())
										&& d.CatalogId != catalog.CatalogId).ToList();
	
									#region 关联更改下级的路径信息
	
									// Breadth-first walk from the moved catalog: each dequeued
									// node hands its already updated path and level to its direct
									// children, which are then queued. Moving 5 from "1/5/" to
									// "1/3/5/" turns child 12 into "1/3/5/12/" with one more
									// level.
									Queue<HgCatalog> queueCatalog = new Queue<HgCatalog>();
									queueCatalog.Enqueue(catalog);
									while (queueCatalog.Count > 0)
									{
										var parent = queueCatalog.Dequeue();
										var allSameLevel = allChild.Where(d => d.ParentCatalogId == parent.CatalogId).ToList();
										foreach (var item in allSameLevel)
										{
											item.CatalogIdPath = parent.CatalogIdPath + item.CatalogId.ToString() + "/";
											item.LevelNum = parent.LevelNum + 1;
											queueCatalog.Enqueue(item);
										}
									}
									#endregion
	
								}
							}
							else
							{
								// Parent unchanged, so the stored path is kept instead of whatever
								// the edited object carries.
								catalog.CatalogIdPath = oldCatalog.CatalogIdPath;
							}
							// Attaching as Modified writes every column, except CreateTime and
							// Creator, which keep their stored values.
							var entry = context.Entry(catalog);
							entry.State = System.Data.Entity.EntityState.Modified;
							entry.Property(s => s.CreateTime).IsModified = false;
							entry.Property(s => s.Creator).IsModified = false;
	
						}
	
						#endregion
	
						// The permission code comes from the request's controller and action, and
						// is empty when none is found.
						var permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
						var operateLog = OperateLogBiz.CreateOperateLog(userOperator.User.UserId, userOperator.User.RealName,
							"编辑目录:" + catalog.CatalogName,
							(permission == null ? "" : permission.PermissionCode), catalog.CatalogId.ToString(), "HgCatalog", "");
	
						// Saved in the same SaveChanges as the catalog change.
						context.HgOperateLog.Add(operateLog);
						context.SaveChanges();
					}
				}
				catch (Exception ex)
				{
					result = ex.ToOperateResult();
				}
				
				return result;
			}
	
			/// <summary>
			/// 删除方法
			/// </summary>
			/// <param name="catalogId"></param>
			/// <returns></returns>
			public static OperateResult DeleteCatalogObject(int catalogId,UserState userOperator)
			{
				OperateResult result = new OperateResult();
				try
				{
					using (EntityFrameworkContainer context = new EntityFrameworkContainer())
					{
						// A missing catalog returns an error message naming the id.
						var catalog = context.HgCatalog.Find(catalogId);
						if (catalog == null)
						{
							result.HasError = true;
							result.Message = string.Format("未发现编号为[{0}]的目录", catalogId);
							return result;
						}
						// The catalog type names the table that holds content rows for catalogs of
						// this type.
						var type=context.HgCatalogType.Find(catalog.TypeCode);
						//判断目录下是否已存在数据信息
						var sql = "select COUNT(*) from " + type.ContentTable + " left join HgCatalog on " + type.ContentTable + ".CatalogId=HgCatalog.CatalogId where HgCatalog.CatalogIdPath like @catalogIdPath+'%'";
						// Counts content rows whose catalog path starts with this catalog's path,
						// covering the catalog and all its descendants; any such row blocks the
						// delete.
						var count = context.Database.SqlQuery<int>(sql, new Object[]{
						new System.Data.SqlClient.SqlParameter("@catalogIdPath", catalog.CatalogIdPath)}).SingleOrDefault();
						if(count>0)
						{
							result.HasError = true;
							result.Message = "当前目录中存在有数据信息,无法执行此操作";
							return result;
						}
						// ExecuteSqlCommand runs at once, before SaveChanges, and removes the
						// descendants; the catalog itself is excluded and removed through the
						// context instead.
						if (catalog.HasChild)//直接进行删除
						{
							context.Database.ExecuteSqlCommand("delete from HgCatalog where CatalogIdPath like @catalogIdPath+'%' and CatalogId <> @catalogId", new Object[]{
						new System.Data.SqlClient.SqlParameter("@catalogIdPath", catalog.CatalogIdPath),
						new System.Data.SqlClient.SqlParameter("@catalogId", catalog.CatalogId)});
						}
						context.HgCatalog.Remove(catalog);
	
						//根据原先的父亲目录进行判断是否存在子目录如果不存在进行HasChild处理
						int parentCount = context.HgCatalog.Where(d => d.ParentCatalogId == catalog.ParentCatalogId && d.CatalogId != catalog.CatalogId).Count();
						// The parent's HasChild flag is cleared when no other child remains under
						// it.
						if (parentCount == 0)
						{
							HgCatalog parentOld = context.HgCatalog.Find(catalog.ParentCatalogId);
							parentOld.HasChild = false;
						}
						#region 添加操作日志
						var permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
						var operateLog = OperateLogBiz.CreateOperateLog(userOperator.User.UserId, userOperator.User.RealName,
							"删除目录:" + catalog.CatalogName,
							(permission == null ? "" : permission.PermissionCode), catalog.CatalogId.ToString(), "HgCatalog", "");
	
						context.HgOperateLog.Add(operateLog);
						#endregion
						// Writes the removal, the parent flag and the log row together.
						context.SaveChanges();
					
					}
				}
				catch (Exception ex)
				{
					result = ex.ToOperateResult();
				}
				
				return result;
			}
			#region 目录类相关方法
	
			/// <summary>
			/// 根据类型获取根目录对象
			/// </summary>
			/// <param name="catalogType"></param>
			/// <returns></returns>
			public static HgCatalog GetRootCatalog(string catalogType)
			{
				
					using (EntityFrameworkContainer context = new EntityFrameworkContainer())
					{
						// Matches the type case-insensitively; SingleOrDefault gives null when no
						// root exists and throws when more than one does.
						return context.HgCatalog.SingleOrDefault(d => d.ParentCatalogId == 0 && d.TypeCode.ToLower() == catalogType.ToLower());
					}
				
			}
	
			/// <summary>
			/// 根据类型查询根目录
			/// </summary>
			/// <param name="catalogType"></param>
			/// <returns></returns>
			public static List<HgCatalog> QueryRootCatalogBy(string catalogType)
			{
				
					using (EntityFrameworkContainer context = new EntityFrameworkContainer())
					{
						// Returns every catalog of the type at any level, matched
						// case-insensitively.
						return context.HgCatalog.Where(d => d.TypeCode.ToLower() == catalogType.ToLower()).ToList();
					}
				
			}
	
	
			/// <summary>
			/// 根据Id获取目录对象
			/// </summary>
			/// <param name="catalogId"></param>
			/// <returns></returns>
			public static HgCatalog GetCatalogById(int catalogId)
			{
				using (EntityFrameworkContainer context = new EntityFrameworkContainer())
				{
					// Find by key, giving null when no row has that id.
					return context.HgCatalog.Find(catalogId);
				}
			}
			#endregion
	
			/// <summary>
			/// 获取指定目录类型的最大排序
			/// </summary>
			/// <param name="catalogType"></param>
			/// <returns></returns>
			public static int GetMaxOrderNo(string catalogType)
			{
				
					using (EntityFrameworkContainer context = new EntityFrameworkContainer())
					{
						// One above the type's highest OrderNo: a highest of 7 gives 8.
						return context.HgCatalog.Where(d => d.TypeCode.ToLower() == catalogType.ToLower()).Max(d => d.OrderNo) + 1;
					}
				
			}
	
			/// <summary>
			/// 根据目录中输入的名称进行重复性检查
			/// </summary>
			/// <param name="catalogName"></param>
			/// <param name="id"></param>
			/// <param name="parentId"></param>
			/// <returns></returns>
			public static int CheckCatalogName(string catalogName, long id, long parentId)
			{
				// Returns -1 when the name already exists under the same parent, excluding the
				// catalog itself on edit, and 1 otherwise.
				int result = 1;
				
					using (EntityFrameworkContainer context = new EntityFrameworkContainer())
					{
						if (id == 0)
						{
							result = context.HgCatalog.Where(p => p.CatalogName == catalogName && p.ParentCatalogId == parentId).Count();
						}
						else
						{
							result = context.HgCatalog.Where(p => p.CatalogName == catalogName && p.ParentCatalogId == parentId && p.CatalogId != id).Count();
						}
						if (result > 0) result = -1;
						else result = 1;
					}
				
				return result;
			}
	
			/// <summary>
			/// 根据目录路径进行验证是否存在对应的目录如不存在自动添加
			/// </summary>
			/// <returns></returns>
			public static int GetCatalogFullPath(string catalogPath, UserState operate, string parentName)
			{
				// Normalizes the path: "Tools\Saw\" with parentName "Tools" becomes "Tools/Saw/",
				// then "Tools/Saw", then "Saw".
				catalogPath = catalogPath.Replace("\\", "/");
				if (catalogPath.EndsWith("/"))
				{
					//去分隔符
					catalogPath = catalogPath.Substring(0, catalogPath.Length - 1);
				}
				if (catalogPath.StartsWith(parentName + "/"))
				{
					catalogPath = catalogPath.Substring(parentName.Length + 1);
				}
				int result = 0;
				using (EntityFrameworkContainer context = new EntityFrameworkContainer())
				{
					// Works only on the "product" type, loaded once into memory for all lookups
					// below.
					var allCatalog = context.HgCatalog.Where(d => d.TypeCode.ToLower() == "product".ToLower()).ToList();
					var attaryCatgalogpath = catalogPath.Split('/');//分隔出全部目录
	
					var parent = allCatalog.Where(p => p.ParentCatalogId == 0).First();
					var currentPaterentId = parent.CatalogId;
					int level = parent.LevelNum;
					string path = parent.CatalogIdPath;
					// Index of the last segment; each segment before it gets HasChild set.
					int total = attaryCatgalogpath.Length - 1;
					if (parent != null)
					{
						for (int i = 0; i < attaryCatgalogpath.Length; i++)
						{
							// Each segment is looked up by name under the previous segment's
							// catalog and created when missing.
							var child = allCatalog.Where(p => p.CatalogName == attaryCatgalogpath[i] && p.ParentCatalogId == currentPaterentId).SingleOrDefault();
							if (child == null)//目录不存在进行目录创建
							{
								level++;
								child = new HgCatalog();
								child.CatalogIdPath = path;
								child.CatalogName = attaryCatgalogpath[i];
								child.CreateTime = DateTime.Now;
								child.Creator = operate.User.RealName;
								child.HasChild = false;
								// One above the highest OrderNo among the catalogs loaded at the
								// start.
								child.OrderNo = allCatalog.Max(d => d.OrderNo) + 1;
								child.LevelNum = level;
								child.TypeCode = "product";
								child.ParentCatalogId = currentPaterentId;
								context.HgCatalog.Add(child);
								// Saved first so the new CatalogId exists for building the path.
								context.SaveChanges();
								child.CatalogIdPath = path + child.CatalogId + "/";
							}
							// Found and created catalogs alike are marked Modified and saved, so
							// the path and HasChild changes persist.
							var entry = context.Entry(child);
							if (i < total)
							{
								child.HasChild = true;
							}
							entry.State = System.Data.Entity.EntityState.Modified;
							entry.Property(s => s.CreateTime).IsModified = false;
							entry.Property(s => s.Creator).IsModified = false;
							context.SaveChanges();
							// Carries path, id and level into the next segment.
							path = child.CatalogIdPath;
							currentPaterentId = child.CatalogId;
							level = child.LevelNum;
							// Ends as the last segment's id: with "A/B", where A exists as id 4 at
							// "1/4/" and B is created as id 9, B's path is "1/4/9/" and 9 is
							// returned.
							result = child.CatalogId;
						}
					}
				}
				return result;
			}
	
	
			/// <summary>
			/// 获取指定类型的下拉列表 
			/// </summary>
			/// <param name="catalogTypeCode"></param>
			/// <returns></returns>
			public static List<SelectListItem> FillCatalogToSelectList(string catalogTypeCode)
			{
				List<SelectListItem> result = new List<SelectListItem>();
				List<HgCatalog> allCatalog = GetCatalogView(catalogTypeCode, null);
				// Starts from parent id 0 at level 0, so the type's root rows come first with no
				// prefix.
				ConvertCatalogToItem(0, 0, ref result, ref allCatalog);
				return result;
			}
	
			/// <summary>
			/// 递归的方式把目录信息转化为下列选项表
			/// </summary>
			/// <param name="parentCatalogId"></param>
			/// <param name="level"></param>
			/// <param name="itemList"></param>
			/// <param name="catalogList"></param>
			private static void ConvertCatalogToItem(int parentCatalogId, int level, ref List<SelectListItem> itemList, ref List<HgCatalog> catalogList)
			{
				// Depth-first, so each catalog's subtree follows it directly in the list.
				List<HgCatalog> sonCatalog = catalogList.Where(c => c.ParentCatalogId == parentCatalogId).ToList();
				foreach (HgCatalog item in sonCatalog)
				{
					string prefix = string.Empty;
					if (level > 0)
						prefix = new string('　', level - 1) + "|--";//全角空格
					itemList.Add(new SelectListItem() { Value = item.CatalogId.ToString(), Text = prefix + item.CatalogName });
					ConvertCatalogToItem(item.CatalogId, level + 1, ref itemList, ref catalogList);
	
				}
			}
	
		
	}
}
