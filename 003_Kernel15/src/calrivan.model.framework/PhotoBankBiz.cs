/*
 * Manages an image library stored in the HgPhotoBank table, along with HgPhotoBankUse rows that
 * record where each image is referenced. Each method opens its own EntityFrameworkContainer and,
 * apart from the read-only and delete-usage methods, writes its changes and an HgOperateLog entry
 * in one SaveChanges call. Deleting an image first counts its HgPhotoBankUse rows and refuses
 * while any exist. It also removes the image's file only when the resolved path lies inside the
 * hgPhotoBank folder under WebSite.EnterpricePhysicalPath. Most write methods catch exceptions and
 * report them through OperateResult.HasError and Message rather than throwing.
 */
using calrivan.control;
using calrivan.entity.framework;
using calrivan.tools;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using System.Web;
using System.Drawing;
using System.Data;
using System.Data.SqlClient;
using System.Net;


namespace calrivan.model.framework
{
   public class PhotoBankBiz
   {
       /// <summary>
       /// 判断文件路径是否位于图片银行目录之内
       /// </summary>
       private static bool IsInPhotoBankFolder(string path)
       {
           try
           {
               // GetFullPath resolves the folder into a rooted, normalized form. The trailing
               // slash keeps a sibling folder such as "hgPhotoBankOld" from passing the prefix
               // test.
               string folder = System.IO.Path.GetFullPath(WebSite.EnterpricePhysicalPath + "/hgPhotoBank/");
               // The candidate is normalized the same way before the case-insensitive prefix test,
               // so ".." segments in a stored Url are resolved first. A record Url of "../x.jpg"
               // therefore lands outside the folder and yields false.
               return System.IO.Path.GetFullPath(path.Replace('\\', '/')).StartsWith(folder, StringComparison.OrdinalIgnoreCase);
           }
           catch
           {
               // Any failure to resolve the path, such as illegal characters or a null path,
               // counts as outside the folder, so no file is deleted.
               return false;
           }
       }

       public class  UrlList
       {
           public string url { get; set; }
       }
       /// <summary>
       /// Returns one page of images with their catalog name and, as numindex, the number of
       /// HgPhotoBankUse rows pointing at each image. The LEFT JOIN keeps images whose catalog row
       /// is missing, with CATALOGNAME null.
       /// </summary>
       public static PagedList<PhotoBankViewEntity> GetSupplierViewByPaging(ICollection<SQLQuery> filter, int pageIndex, int pageSize = 10)
       {
           using (EntityFrameworkContainer context = new EntityFrameworkContainer())
           {
               StringBuilder strSql = new StringBuilder();
               strSql.AppendLine("SELECT HGPHOTOBANK.*,HGCATALOG.CATALOGNAME,");
               strSql.AppendLine("(select COUNT(PhotoBankId) from HgPhotoBankUse where HgPhotoBankUse.PhotoBankId=HgPhotoBank.PhotoBankId) as numindex ");
               strSql.AppendLine(" FROM  HGPHOTOBANK LEFT JOIN HGCATALOG ON HGCATALOG.CATALOGID=HGPHOTOBANK.CATALOGID");


               // Sort order handed to ProcedurePager separately from the SQL text, so the query
               // itself carries no ORDER BY.
               string orderByString = "CreateTime DESC";
               if (filter != null)
               {
                   bool isFisrt = true;
                   // Each SQLQuery is rendered with ToString and spliced into the SQL text. The
                   // first one opens the WHERE clause and the rest are ANDed, so a null or empty
                   // collection returns every image.
                   foreach (SQLQuery sql in filter)
                   {
                       if (isFisrt)
                           strSql.Append(" WHERE ").Append(sql.ToString());
                       else
                           strSql.Append(" AND ").Append(sql.ToString());

                       isFisrt = false;
                   }
               }

                return context.Database.ProcedurePager<PhotoBankViewEntity>(strSql.ToString(), orderByString, pageIndex, pageSize);

           }
       }
       /// <summary>
       /// Returns every matching image, oldest first. A null expression returns the whole table.
       /// </summary>
       public static List<HgPhotoBank> QueryHgPhotoBank(Expression<Func<HgPhotoBank, bool>> searchEntry)
       {
           using (EntityFrameworkContainer context = new EntityFrameworkContainer())
           {
               IQueryable<HgPhotoBank> list = context.HgPhotoBank.OrderBy(u => u.CreateTime).AsQueryable();
               if (searchEntry!= null)
                   list = list.Where(searchEntry);
               return list.ToList();
           }
       }

       /// <summary>
       /// Same pattern as QueryHgPhotoBank, ordered by ListOrder.
       /// </summary>
       public static List<HgPhotoBankUse> QueryHgPhotoBankUse(Expression<Func<HgPhotoBankUse, bool>> searchEntry)
       {
           using (EntityFrameworkContainer context = new EntityFrameworkContainer())
           {
               var list = context.HgPhotoBankUse.OrderBy(u => u.ListOrder).AsQueryable();
               if (searchEntry != null) list = list.Where(searchEntry);
               return list.ToList();
           }
       }

       /// <summary>
       /// Never returns null. A missing id yields a blank HgPhotoBank with PhotoBankId 0, which
       /// OpeateHgPhotoBank would treat as a new record.
       /// </summary>
       public static HgPhotoBank GetHgPhotoBank(int photobankid)
       {
           using (EntityFrameworkContainer context = new EntityFrameworkContainer())
           {
                HgPhotoBank entity = context.HgPhotoBank.Find(photobankid);
                if (entity == null)
                    entity = new HgPhotoBank();
                return entity;
           }
       }

       /// <summary>
       /// 添加、修改
       /// </summary>
       public static OperateResult OpeateHgPhotoBank(HgPhotoBank hgphotobank, UserState userOperator)
       {
           OperateResult result = new OperateResult();
           try
           {
               using (EntityFrameworkContainer context = new EntityFrameworkContainer())
               {
                   // A zero key means insert. Any other key attaches the detached entity and marks
                   // every column modified.
                   if (hgphotobank.PhotoBankId == 0)
                   {
                       context.HgPhotoBank.Add(hgphotobank);
                   }
                   else
                   {
                       var entry = context.Entry(hgphotobank);
                       entry.State = System.Data.Entity.EntityState.Modified;
                       // CreateTime and Creator are excluded from the UPDATE, so values posted
                       // back for them are ignored and the originals stay.
                       entry.Property(s => s.CreateTime).IsModified = false;
                       entry.Property(s => s.Creator).IsModified = false;
                   }

                   HgPermission permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, "Edit");
                   // The log row is saved by the same SaveChanges as the image, so neither is
                   // written if the other fails.
                   HgOperateLog operateLog = OperateLogBiz.CreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "添加图片银行数据:" + hgphotobank.DisplayName, permission == null ? "" : permission.PermissionCode, hgphotobank.PhotoBankId.ToString(), "HgPhotoBank", ""); 
                   context.HgOperateLog.Add(operateLog); 
                   context.SaveChanges();
               }
           }
           catch (Exception ex)
           {
               result.HasError = true;
               result.Message = ex.Message;
           }


           return result;
       }

       /// <summary>
       /// Renames existing images, writing only the trimmed DisplayName taken from each incoming
       /// item.
       /// </summary>
       public static OperateResult OpeateMoreHgPhotoBank(List<HgPhotoBank> hgphotobank, UserState userOperator)
       {
           OperateResult result = new OperateResult();
           try
           {
               using (EntityFrameworkContainer context = new EntityFrameworkContainer())
               {
                   foreach (var item in hgphotobank)
                   {
                       // Each item is reloaded by id. An id with no row leaves model null, and the
                       // exception is caught below before SaveChanges runs, so none of the renames
                       // are saved.
                       var model = context.HgPhotoBank.Where(p => p.PhotoBankId == item.PhotoBankId).FirstOrDefault();
                       model.DisplayName = item.DisplayName.Trim();
                       var entry = context.Entry(model);
                       entry.State = System.Data.Entity.EntityState.Modified;
                       // The whole reloaded row is marked modified except CreateTime, but only
                       // DisplayName was changed on it.
                       entry.Property(s => s.CreateTime).IsModified = false;

                   }
                  
                   context.SaveChanges();
               }
           }
           catch (Exception ex)
           {
               result.HasError = true;
               result.Message = ex.Message;
           }

           return result;
       }

       /// <summary>
       /// Inserts all given images plus a single log entry in one SaveChanges, so the batch is
       /// stored as a whole or not at all.
       /// </summary>
       public static OperateResult OpeateMoreInsertHgPhotoBank(List<HgPhotoBank> hgphotobank, UserState userOperator)
       {
           OperateResult result = new OperateResult();
           try
           {
               using (EntityFrameworkContainer context = new EntityFrameworkContainer())
               { 
                   context.HgPhotoBank.AddRange(hgphotobank);
                   HgPermission permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, "BatchUpload");
                   HgOperateLog operateLog = OperateLogBiz.CreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "批量上传图片银行数据:", permission == null ? "" : permission.PermissionCode, "", "HgPhotoBank", ""); 
                   context.HgOperateLog.Add(operateLog); 
                   context.SaveChanges();
               }
           }
           catch (Exception ex)
           {
               result.HasError = true;
               result.Message = ex.Message;
           }

           return result;
       }

      

       /// <summary>
       /// Downloads an image over HTTP GET with a 180-second timeout (180000 ms). It returns null
       /// on any failure, whether from a bad URL, a network error or data that is not an image.
       /// </summary>
       public static Image SaveImage(string url)
       {
           HttpWebResponse res = null;
           Bitmap img = null;
           try
           {
               Uri httpUrl = new Uri(url);
               HttpWebRequest req = (HttpWebRequest)WebRequest.Create(httpUrl);
               req.Timeout = 180000;
               req.Method = "GET";
               res = (HttpWebResponse)req.GetResponse();
               //复制一份图片，不依赖随后关闭的响应流
               using (Bitmap source = new Bitmap(res.GetResponseStream()))
                   img = new Bitmap(source);
           }
           catch (System.Exception ex)
           {
               // The exception is captured only into a local, so callers learn of failure solely
               // from the null return.
               string str = ex.Message;
           }
           finally
           {
               // The response is closed on every path. This is possible because the Bitmap was
               // already copied above, and disposing the stream-backed source no longer matters.
               if (res != null)
               {
                   res.Close();
               }
           }
           return img;

       }

       /// <summary>
       /// Creates image records that point at remote URLs without downloading them. Url holds the
       /// address as given, and no FileSize is set.
       /// </summary>
       public static OperateResult OperateMoreInsertHgPhotoBankByNetWork(string optionStr, string catalogidStr, UserState userOperator)
       {
           var result = new OperateResult();
           // Parsing happens outside the try, so malformed JSON throws to the caller instead of
           // coming back in the OperateResult.
           List<UrlList> urlList = (List<UrlList>)JsonConvert.DeserializeObject<List<UrlList>>(optionStr);
           List<HgPhotoBank> netPhotoList = new List<HgPhotoBank>();
           try
           {
               long catalogid = 0;
               // With no catalog given, the images go into the root "photobank" catalog. Otherwise
               // the string must parse as Int64, or the exception is reported in result.
               if (string.IsNullOrEmpty(catalogidStr))
               {
                   var entity = CatalogBiz.GetRootCatalog("photobank");
                   catalogid = entity.CatalogId;
               }
               else
               {
                   catalogid = Convert.ToInt64(catalogidStr);
               }
               HgPhotoBank model = null;
               int sumError = 0;
               int upCount = 0;

               int sumcnt = urlList.Count;
               string patt = ".gif|.jpg|.jpeg|.png|.bmp";
               for (int i = 0; i < urlList.Count; i++)
               {
                   var strUrl = urlList[i].url;

                   if (!System.Text.RegularExpressions.Regex.IsMatch(strUrl, patt, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                   {
                       // Rejected URLs are counted as failures and produce no record.
                       sumError++;
                       continue;
                   }
                   model = new HgPhotoBank();
                   // A GUID without dashes is 32 hex characters. Remove(6) keeps the first six,
                   // for example "3f9a1c", as a random display name.
                   string displayname = Guid.NewGuid().ToString().Replace("-","");
                   model.DisplayName = displayname.Remove(6);
                   model.Url = strUrl;
                   model.CreateTime = DateTime.Now;
                   model.Creator = userOperator.User.RealName;
                   model.PhotoSource = "网络上传";
                   model.CatalogId = catalogid;
                   netPhotoList.Add(model);
                   // upCount counts records queued for insert, not successful downloads.
                   upCount++;
               }

               // The insert's OperateResult replaces the local one. Its error, if any, is what the
               // caller sees.
               result = OpeateMoreInsertHgPhotoBank(netPhotoList, userOperator);
               // The list is attached even when the insert failed.
               result.PutValue("Data", netPhotoList);
               // On success, the message reports total, accepted and rejected counts. For example,
               // 5 URLs with 2 rejected gives totals 5, 3 and 2.
               if (!result.HasError) result.Message = string.Format("共{0}张,上传成功{1}张,失败{2}张", sumcnt, upCount, sumError);

           }
           catch (Exception ex)
           {
               result.HasError = true;
               result.Message = ex.Message;
           }

           return result;
       }

       /// <summary>
       /// Returns how many places reference the image. Zero means it is free to delete.
       /// </summary>
       public static int CheckIndexByHgphotoBankid(int hgphotobankid)
       {
           using (EntityFrameworkContainer context = new EntityFrameworkContainer())
           {
               return context.HgPhotoBankUse.Where(p => p.PhotoBankId == hgphotobankid).Count();

           }
       }

       /// <summary>
       /// Checks run in this order: record exists, no references, then file removal, entity removal
       /// and the log, with SaveChanges last.
       /// </summary>
       public static OperateResult DelHgPhotoBank(int hgphotobankid, UserState userOperator)
       {
           OperateResult result = new OperateResult();
           try
           {
               using (EntityFrameworkContainer context = new EntityFrameworkContainer())
               {
                   var entity = context.HgPhotoBank.Find(hgphotobankid);
                   if (entity == null)
                   {
                       result.HasError = true;
                       result.Message = "未找到该条记录，或该记录已删除！";
                       return result;
                   }
                   // The reference count runs in its own context, separate from the one holding
                   // the entity.
                   if (CheckIndexByHgphotoBankid(hgphotobankid) > 0)
                   {
                       result.HasError = true;
                       result.Message = "您已经在其他地方使用了该图片！无法删除";
                       return result; 
                   }
                   // The stored Url is appended to the library folder path. IsInPhotoBankFolder
                   // then decides whether that file may be removed.
                   string pathserver = WebSite.EnterpricePhysicalPath + "\\hgPhotoBank\\" +  entity.Url;
                   if (IsInPhotoBankFolder(pathserver))
                       FileOperate.DeleteFile(pathserver);
                   context.HgPhotoBank.Remove(entity);
                   HgPermission permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                   OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "删除图片银行记录：" + entity.DisplayName, permission == null ? "" : permission.PermissionCode, entity.PhotoBankId.ToString(), "HgPhotoBank", ""); 
                   context.SaveChanges();
               }
           }
           catch (Exception ex)
           {
               result.HasError = true;
               result.Message = ex.Message;
           }


           return result;
       }

       /// <summary>
       /// 批量删除
       /// </summary>
       public static OperateResult DelMorPhotoBank(string options, UserState userOperator) {
           var result = new OperateResult();
           using (EntityFrameworkContainer context = new EntityFrameworkContainer()) {
               try {
                   long[] cantphotobankid;
                   long[] photobankid;
                   StringBuilder strsql = new StringBuilder();
                   strsql.Append("SELECT  * FROM HGPHOTOBANK WHERE (SELECT COUNT(PHOTOBANKID) FROM HGPHOTOBANKUSE ");
                   // Each id is parsed as long before being joined back into the IN list. A
                   // non-numeric or empty entry, including an empty options string, throws
                   // FormatException.
                   strsql.AppendFormat(" WHERE HGPHOTOBANKUSE.PHOTOBANKID=HGPHOTOBANK.PHOTOBANKID)>0 AND HGPHOTOBANK.PHOTOBANKID IN({0})", string.Join(",", options.Split(',').Select(s => long.Parse(s))));
                   var cantphotobanklist = context.Database.SqlQuery<HgPhotoBank>(strsql.ToString()).ToList();
                   cantphotobankid = new long[cantphotobanklist.Count];
                   // Referenced images are collected, and the result is flagged with ErrorCode
                   // "-1" and their names joined by "/". Processing then continues for the rest.
                   // For example, options "3,5,8" with 5 referenced deletes 3 and 8 and reports 5.
                   if (cantphotobanklist.Count > 0) {
                       string strErr = "";
                       int cnt = 0;
                       foreach (var entitycant in cantphotobanklist) {
                           var item = entitycant;
                           strErr += item.DisplayName + "/";
                           cantphotobankid[cnt] = item.PhotoBankId;
                           cnt++;
                       }
                       result.HasError = true;
                       result.ErrorCode = "-1";
                       result.Message =  "以下图片未删除（已被其他地方使用）:</br>" + strErr;
                   } 
                   photobankid = options.Split(',').Select(s => long.Parse(s)).ToArray();
                   // The file-removal loop and the RemoveRange below apply the same two filters,
                   // so files are removed only for rows that are actually deleted.
                   foreach (var entity in context.HgPhotoBank.Where(p=>photobankid.Contains(p.PhotoBankId)).Where(p=>!cantphotobankid.Contains(p.PhotoBankId))) {
                       var item = entity;
                       string pathserver = WebSite.EnterpricePhysicalPath + "\\hgPhotoBank\\" + item.Url;
                       if (IsInPhotoBankFolder(pathserver))
                           FileOperate.DeleteFile(pathserver);
                   }
                   context.HgPhotoBank.RemoveRange(context.HgPhotoBank.Where(p => photobankid.Contains(p.PhotoBankId)).Where(p => !cantphotobankid.Contains(p.PhotoBankId)));
                   HgPermission permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                   OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "批量删除图片银行记录", permission == null ? "" : permission.PermissionCode, "", "HgPhotoBank","主键id：" + options); 
                   context.SaveChanges();
               }
               catch (Exception) {
                   throw;
               }
           }
           return result;
       }

      
       /// <summary>
       /// Formats the total FileSize of local uploads as text, treating FileSize as kilobytes. For
       /// example, 1049601 becomes "1GB 1MB 1kb", since 1048576 + 1024 + 1 = 1049601.
       /// </summary>
       public static string DisPlayUseSize()
       {
           string sizeinfo = "";
           decimal size = 0;
           using (EntityFrameworkContainer context = new EntityFrameworkContainer())
           {
                // ISNULL makes an empty table sum to 0 instead of DBNull, so the Convert below
                // does not fail.
                var strsql = "select ISNULL(sum(FileSize),0) from HgPhotoBank where PhotoSource ='本地上传'";
                DataTable dt = context.Database.SqlQueryForDataTable(strsql, null);
                size = Convert.ToDecimal(dt.Rows[0][0]);
           }
           // Decimal division followed by an int cast truncates: gb is whole multiples of
           // 1024*1024, and mb is the whole megabytes left within the current gigabyte.
           var gb = (int)(size/1024/1024);
           var mb = (int)(size / 1024 % 1024);
           var kb = 0;
           if (gb > 0) {
               sizeinfo += gb + "GB ";
               if (mb > 0) {
                   sizeinfo += mb + "MB ";
               }
               // size % 1024 % 1024 equals size % 1024, the leftover kilobytes.
               kb = (int)(size % 1024 % 1024);
               if (kb > 0) {
                   sizeinfo += kb + "kb";
               }
           } else {
               if (mb > 0) {
                   sizeinfo += mb + "MB ";
                   kb = (int)(size % 1024);
                   if (kb > 0) {
                       sizeinfo += kb + "KB";
                   }
               } else {
                   // Below 1024 the value is shown as whole kilobytes, for example 500 becomes
                   // "500KB". A total that truncates to 0 gives "0KB".
                   kb = (int)(size);
                   if (kb > 0) {
                       sizeinfo += kb + "KB";
                   } else {
                       sizeinfo = "0KB";
                   }
               }
           }
           return sizeinfo;
       }

       /// <summary>
       /// Lists the images referenced by one owner row, identified by UseId and the table name in
       /// UseTable, with each usage's IsMain and UseColumn, in ListOrder. Values are passed as SQL
       /// parameters.
       /// </summary>
       public static List<PhotoBankUseViewEntity> QueryPlayHgPhotoBankUseList(long useId, string tableName, string useColumn)
       {
           using (EntityFrameworkContainer context = new EntityFrameworkContainer())
           {

               StringBuilder sql = new StringBuilder();
               sql.AppendLine("select HgPhotoBank.*,IsMain,UseColumn from HgPhotoBankUse join HgPhotoBank on HgPhotoBankUse.PhotoBankId=HgPhotoBank.PhotoBankId  ");
               sql.AppendLine("where UseId=@UseId and UseTable=@ErpProduct");
               sql.AppendLine("order by HgPhotoBankUse.ListOrder");
               
               SqlParameter[] parameters = new SqlParameter[] { 
                    new SqlParameter(){ParameterName="@UseId",Value=useId},
                     new SqlParameter(){ParameterName="@ErpProduct",Value=tableName}
               
               };
               return context.Database.SqlQuery<PhotoBankUseViewEntity>(sql.ToString(),parameters).ToList();
           }
       }

       /// <summary>
       /// Makes the stored usages of one owner match the given list: it inserts the missing ones,
       /// removes the ones absent from the list, and copies ListOrder and IsMain onto the ones
       /// kept.
       /// </summary>
       public static OperateResult EditHgPhotoUse(List<HgPhotoBankUse> hgphotobankuse, UserState userOperator)
       { 
           OperateResult result = new OperateResult();
           try
           {
               using (EntityFrameworkContainer context = new EntityFrameworkContainer())
               {
                   // The owner is taken from the first element, so every element must share UseId
                   // and UseTable. An empty list throws here, and the exception is reported in
                   // result.
                   var useid = hgphotobankuse[0].UseId;
                   var tablename =  hgphotobankuse[0].UseTable;
                   var usecolumn = hgphotobankuse[0].UseColumn;
                   var checked_inLt = context.HgPhotoBankUse.Where(p => p.UseId == useid && p.UseTable == tablename).ToList(); 
                   // Set differences and the intersection use PhotoBankViewEntityCompare to decide
                   // whether an incoming row and a stored row are the same usage.
                   var addlist = hgphotobankuse.Except(checked_inLt, new calrivan.entity.framework.PhotoBankViewEntityCompare()).ToList();
                   context.HgPhotoBankUse.AddRange(addlist);  //新增的

                   var dellist = checked_inLt.Except(hgphotobankuse, new calrivan.entity.framework.PhotoBankViewEntityCompare()).ToList();
                   context.HgPhotoBankUse.RemoveRange(dellist);//要删掉的

                   var updlist = checked_inLt.Intersect(hgphotobankuse, new calrivan.entity.framework.PhotoBankViewEntityCompare()).ToList();
                   int cnt = 0;
                   foreach (var item in updlist)
                   {
                       // Kept rows are paired with incoming rows by UseColumn and PhotoBankId. If
                       // no pair is found, the stored values stay unchanged.
                       var fd = hgphotobankuse.Where(p => p.UseColumn == item.UseColumn && p.PhotoBankId == item.PhotoBankId).FirstOrDefault();
                       if (fd != null)
                       {
                           item.ListOrder = fd.ListOrder;
                           item.IsMain = fd.IsMain;
                           var entry = context.Entry(item);
                           entry.State = System.Data.Entity.EntityState.Modified;
                       }
                       cnt++;
                   }

                   HgPermission permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, "Edit");
                   HgOperateLog operateLog = OperateLogBiz.CreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "引用图片银行数据:" + hgphotobankuse[0].UseId, permission == null ? "" : permission.PermissionCode, "", "HgPhotoBankUse", "");
                   context.HgOperateLog.Add(operateLog); 
                   // Inserts, deletes, updates and the log entry are all written in this single
                   // SaveChanges.
                   context.SaveChanges();
               }
           }
           catch (Exception ex)
           {
               result.HasError = true;
               result.Message = ex.Message;
           }


           return result;
       }
       /// <summary>
       /// Removes every usage of the owner identified by UseId and UseTable.
       /// </summary>
       public static OperateResult DelHgPhotoUse(long useId, string tableName, string useColumn)
       {
           OperateResult result = new OperateResult();
           try
           {
               using (EntityFrameworkContainer context = new EntityFrameworkContainer())
               {
                   string sql = "delete from  HgPhotoBankUse where UseId=@UseId and UseTable=@UseTable ";
                   SqlParameter[] parameters = new SqlParameter[] { 
                    new SqlParameter(){ParameterName="@UseId",Value=useId},
                     new SqlParameter(){ParameterName="@UseTable",Value=tableName}
                   };
                   // ExecuteSqlCommand runs the DELETE immediately, so no SaveChanges is needed
                   // and no operate log is written.
                   context.Database.ExecuteSqlCommand(sql, parameters);
               }
           }
           catch (Exception ex)
           {
               result.HasError = true;
               result.Message = ex.Message;
           }


           return result;
       }
   }
}
