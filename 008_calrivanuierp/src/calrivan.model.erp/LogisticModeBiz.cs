/*
 * Manages the shipping modes under each carrier and the label templates attached to them, and
 * builds the parameter and customs data that labels print. Listing uses the ModeViewSql subquery,
 * which is aliased back to ErpLogisticMode so filters can name its own columns and the joined
 * LogisticName, LogisticStatus or HasTemplete without a prefix. Single-mode reads and the
 * selectable-mode query reuse GetLogisticModeList by adding filters. The three enable/disable
 * entry points all go through SetActive. RefreshlogisticModel syncs modes with the carrier service
 * through LogisticBiz.CallLogisticService. Modes refer to templates by TemCode text, which is why
 * deleting a template clears those codes on its modes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Web.Mvc;
using calrivan.control;
using calrivan.entity.erp;
using calrivan.model.framework;
using calrivan.tools;
using Newtonsoft.Json.Linq;

namespace calrivan.model.erp
{
    /// <summary>
    /// 物流方式与物流面单模板
    /// </summary>
    public class LogisticModeBiz
    {
        /// <summary>
        /// 物流方式视图（物流商名称、代码，是否已设地址面单模板 HasTemplete），条件可用 ErpLogisticMode 及无前缀的列名
        /// </summary>
        private const string ModeViewSql = @"SELECT * FROM (SELECT ErpLogisticMode.*, ErpLogistic.LogisticName, ErpLogistic.LogisticCode, ErpLogistic.StatusCode AS LogisticStatus,
 CASE WHEN COALESCE(ErpLogisticMode.AddressTemCode, '') = '' THEN 'N' ELSE 'Y' END AS HasTemplete
 FROM ErpLogisticMode LEFT JOIN ErpLogistic ON ErpLogistic.LogisticId = ErpLogisticMode.LogisticId) ErpLogisticMode";

        #region 物流方式

        /// <summary>
        /// 物流方式列表（物流商的全部方式）
        /// </summary>
        public static PagedList<LogisticModeViewEntity> GetLogisticModeList(List<SQLQuery> filter, int pageIndex, int pageSize, string orderBy)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // An empty orderBy falls back to carrier id, then mode id, which gives a stable
                // page order.
                return db.Database.ProcedurePager<LogisticModeViewEntity>(ModeViewSql + OrderBiz.Where(filter),
                    string.IsNullOrEmpty(orderBy) ? "LogisticId, LogisticModeId" : orderBy, pageIndex, pageSize);
            }
        }

        /// <summary>
        /// 可选的物流方式：物流商已启用、物流商提供且已启用的方式
        /// </summary>
        public static PagedList<LogisticModeViewEntity> QueryErpLogisticMode(List<SQLQuery> filter, int pageIndex, int pageSize, string orderBy)
        {
            // The caller's filter is copied, so the added condition does not change the caller's
            // list; a null filter becomes an empty one. The added condition requires carrier
            // status 1 and a mode that the carrier offers and the user has enabled.
            var query = new List<SQLQuery>(filter ?? new List<SQLQuery>()) { new SQLQuery("LogisticStatus = 1 AND SystemIsActive = 1 AND IsActive = 1") };
            return GetLogisticModeList(query, pageIndex, pageSize, orderBy);
        }

        public static LogisticModeViewEntity GetErpLogisticMode(int? logisticModeId)
        {
            // One mode is read as a one-row page; a null id becomes 0, and FirstOrDefault gives
            // null when nothing matches.
            return GetLogisticModeList(new List<SQLQuery> { new SQLQuery("LogisticModeId = {0}", logisticModeId ?? 0) }, 1, 1, "").FirstOrDefault();
        }

        /// <summary>
        /// 订单配送的物流方式，没有时为0
        /// </summary>
        public static int GetlogisticModeIdUseOrderId(int orderId)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // This takes the mode of the first delivery row for the order, with no ordering
                // applied. No delivery and a null mode both give 0.
                return db.ErpDelivery.Where(d => d.OrderId == orderId).Select(d => d.LogisticModeId).FirstOrDefault() ?? 0;
            }
        }

        /// <summary>
        /// 新增或修改物流方式（名称必填）；新增的为物流商提供的方式（SystemIsActive），面单模板另行设置
        /// </summary>
        public static OperateResult SaveLogisticMode(ErpLogisticMode mode, UserState user)
        {
            if (string.IsNullOrWhiteSpace(mode.LogisticMode))
                return new OperateResult { HasError = true, Message = "物流方式名称不允许为空" };
            try
            {
                using (EntityErpContainer db = new EntityErpContainer())
                {
                    // Find with id 0 normally returns nothing, so a zero id creates a new mode. A
                    // positive id that does not exist is an error, not an insert.
                    ErpLogisticMode saved = db.ErpLogisticMode.Find(mode.LogisticModeId);
                    if (saved == null && mode.LogisticModeId > 0)
                        return new OperateResult { HasError = true, Message = "物流方式不存在" };
                    if (saved == null)
                    {
                        // LogisticId and SystemIsActive are set only on creation. Edits never
                        // change the carrier or SystemIsActive, and template codes are left to
                        // SetLogisticTem.
                        saved = new ErpLogisticMode { LogisticId = mode.LogisticId, SystemIsActive = true };
                        db.ErpLogisticMode.Add(saved);
                    }
                    // Only these fields are copied onto the tracked row, so any column not listed
                    // keeps its stored value.
                    saved.LogisticModeCode = mode.LogisticModeCode;
                    saved.LogisticMode = mode.LogisticMode;
                    saved.LogisticModeEN = mode.LogisticModeEN;
                    saved.CustomerAgreement = mode.CustomerAgreement;
                    saved.IsActive = mode.IsActive;
                    saved.Remarks = mode.Remarks;
                    db.SaveChanges();
                    // After SaveChanges, a new mode carries its generated id.
                    return new OperateResult { ResultObject = saved.LogisticModeId };
                }
            }
            catch (Exception ex)
            {
                return ex.ToOperateResult();
            }
        }

        public static OperateResult DeleteLogisticMode(int logisticModeId, UserState user)
        {
            return OrderBiz.Remove<ErpLogisticMode>(logisticModeId, "物流方式不存在");
        }

        /// <summary>
        /// 启用（statues 为 1）或停用物流方式
        /// </summary>
        public static OperateResult EnableLogisticMode(int logisticModeId, string statues, UserState user)
        {
            // Any statues value other than exactly "1" disables the mode.
            return SetActive(new Dictionary<int, bool> { { logisticModeId, statues == "1" } });
        }

        /// <summary>
        /// 批量设置物流方式的启用状态（LogisticModeId、IsActive）
        /// </summary>
        public static OperateResult ChangeActiveStatus(List<ErpLogisticMode> modes, string userName)
        {
            // A repeated LogisticModeId makes ToDictionary throw, and nothing here catches it.
            return SetActive(modes.ToDictionary(m => m.LogisticModeId, m => m.IsActive));
        }

        /// <summary>
        /// 批量设置物流方式的启用状态（表的列 LogisticModeId、IsActive）
        /// </summary>
        public static OperateResult UpdateLogisticModeState(UserState user, DataTable modes)
        {
            // Rows whose values Convert cannot turn into an int and a bool make this throw, and so
            // do repeated ids.
            return SetActive(modes.Rows.Cast<DataRow>().ToDictionary(r => Convert.ToInt32(r["LogisticModeId"]), r => Convert.ToBoolean(r["IsActive"])));
        }

        private static OperateResult SetActive(Dictionary<int, bool> states)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Changes collect on tracked entities and are saved once after the loop. If any id
                // is missing, the method returns before SaveChanges and no state changes.
                foreach (var state in states)
                {
                    ErpLogisticMode mode = db.ErpLogisticMode.Find(state.Key);
                    if (mode == null)
                        return new OperateResult { HasError = true, Message = "物流方式不存在" };
                    mode.IsActive = state.Value;
                }
                db.SaveChanges();
                return new OperateResult();
            }
        }

        /// <summary>
        /// 从物流商接口刷新物流方式（接口凭据为 LogisticColumn6，没有时为 LogisticColumn4）：新的方式加入（停用），
        /// 已有的更新名称，物流商不再提供的标为非系统提供（SystemIsActive）；MapData 的 Added、Updated、Removed 为各自的数目
        /// </summary>
        public static OperateResult RefreshlogisticModel(int logisticId, UserState user)
        {
            try
            {
                using (EntityErpContainer db = new EntityErpContainer())
                {
                    ErpLogistic logistic = db.ErpLogistic.Find(logisticId);
                    if (logistic == null)
                        return new OperateResult { HasError = true, Message = "物流商不存在" };
                    // The token stored by activation takes precedence; without one, the account
                    // column is sent as the key.
                    string key = string.IsNullOrEmpty(logistic.LogisticColumn6) ? logistic.LogisticColumn4 : logistic.LogisticColumn6;
                    // The carrier's LogisticCode is the first path segment of the request.
                    JObject answer = LogisticBiz.CallLogisticService(logistic.LogisticCode + "/channels", new NameValueCollection { { "key", key } });
                    if (answer["Error"] != null)
                        return new OperateResult { HasError = true, Message = "刷新物流方式失败：" + answer["Error"] };
                    // All stored modes of this carrier are loaded once. Each code the service
                    // returns is removed from this list, so the modes left at the end are the ones
                    // the carrier no longer offers.
                    var modes = db.ErpLogisticMode.Where(m => m.LogisticId == logisticId).ToList();
                    int added = 0, updated = 0;
                    // If the reply has no Channels array, the loop throws and the catch turns it
                    // into an error result.
                    foreach (JToken channel in answer["Channels"])
                    {
                        string code = (string)channel["Code"];
                        // Matching is by exact LogisticModeCode. If two stored modes share a code,
                        // only the first is updated and the other stays in the list.
                        ErpLogisticMode mode = modes.FirstOrDefault(m => m.LogisticModeCode == code);
                        if (mode == null)
                        {
                            // IsActive is not set here, so a new mode keeps the entity's default.
                            mode = new ErpLogisticMode { LogisticId = logisticId, LogisticModeCode = code };
                            db.ErpLogisticMode.Add(mode);
                            added++;
                        }
                        else
                        {
                            modes.Remove(mode);
                            updated++;
                        }
                        mode.LogisticMode = (string)channel["Name"];
                        mode.LogisticModeEN = (string)channel["NameEN"];
                        // This also restores a mode that an earlier refresh had marked as no
                        // longer offered.
                        mode.SystemIsActive = true;
                    }
                    foreach (ErpLogisticMode gone in modes)
                        gone.SystemIsActive = false;
                    db.SaveChanges();
                    // Example: the service returns codes A, B and C, and the stored modes are B, C
                    // and D. A is added, B and C are updated and D is flagged, giving Added 1,
                    // Updated 2 and Removed 1.
                    OperateResult result = new OperateResult { Message = "新增" + added + "个、更新" + updated + "个、停止提供" + modes.Count + "个物流方式" };
                    result.PutValue("Added", added);
                    result.PutValue("Updated", updated);
                    result.PutValue("Removed", modes.Count);
                    return result;
                }
            }
            catch (Exception ex)
            {
                return ex.ToOperateResult();
            }
        }

        #endregion

        #region 面单模板

        /// <summary>
        /// 为物流方式设置地址面单（temType 1）或报关面单（2）模板，temCode 为空时取消
        /// </summary>
        public static OperateResult SetLogisticTem(int logisticModeId, int temType, string temCode, string printInterface, string addressPrintInterface, string declarationPrintInterface)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                ErpLogisticMode mode = db.ErpLogisticMode.Find(logisticModeId);
                if (mode == null)
                    return new OperateResult { HasError = true, Message = "物流方式不存在" };
                // An empty temCode skips this check and clears the template. Otherwise the code
                // must exist with the same type, so an address template code cannot be set as a
                // declaration template.
                if (!string.IsNullOrEmpty(temCode) && !db.ErpLogisticPrintTem.Any(t => t.TemCode == temCode && (short)t.TemType == temType))
                    return new OperateResult { HasError = true, Message = "面单模板不存在" };
                // Any temType other than Address, not only 2, writes the declaration template.
                if (temType == (int)EnumLogisticPrintTemType.Address)
                    mode.AddressTemCode = temCode;
                else
                    mode.DeclarationTemCode = temCode;
                db.SaveChanges();
                return new OperateResult();
            }
        }

        public static ErpLogisticPrintTem GetLogisticPrintTem(string temCode)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                return db.ErpLogisticPrintTem.FirstOrDefault(t => t.TemCode == temCode);
            }
        }

        public static ErpLogisticPrintTem GetErpLogisticPrintTem(int? printTemId)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // A null id becomes 0.
                return db.ErpLogisticPrintTem.Find(printTemId ?? 0);
            }
        }

        /// <summary>
        /// 模板市场的物流商标签：有该类模板（temType 为0时不限类型）的物流商代码，logisticCode 为选中的
        /// </summary>
        public static List<SelectListItem> GetLogisticModeMarketTab(string logisticCode, int temType)
        {
            // An empty code lists every template of the type. Each distinct LogisticCode is then
            // kept in the order the query sorted them, and the item matching logisticCode is
            // marked selected.
            return GetErpLogisticModeByLogisticCode("", temType).Select(t => t.LogisticCode).Distinct()
                .Select(c => new SelectListItem { Text = c, Value = c, Selected = c == logisticCode }).ToList();
        }

        /// <summary>
        /// 物流商（LogisticCode）或打印接口（PrintInterface）的模板，logisticCode 为空时为全部；temType 为0时不限类型
        /// </summary>
        public static List<ErpLogisticPrintTem> GetErpLogisticModeByLogisticCode(string logisticCode, int temType)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // The same argument is compared with both LogisticCode and PrintInterface, so
                // templates named either way match. Only the empty string selects all templates.
                return db.ErpLogisticPrintTem.Where(t => (logisticCode == "" || t.LogisticCode == logisticCode || t.PrintInterface == logisticCode)
                    && (temType == 0 || (short)t.TemType == temType)).OrderBy(t => t.LogisticCode).ThenBy(t => t.TemCode).ToList();
            }
        }

        /// <summary>
        /// 新的自定义模板代码：地址面单 CA001、报关面单 CD001 起依次编号
        /// </summary>
        public static string GetNextCustomizeTemCode(int temType)
        {
            // Any temType other than Address gets the declaration prefix.
            string prefix = temType == (int)EnumLogisticPrintTemType.Address ? "CA" : "CD";
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // StartsWith becomes a LIKE prefix match, so every code that begins with the
                // prefix is read.
                var codes = db.ErpLogisticPrintTem.Where(t => t.TemCode.StartsWith(prefix)).Select(t => t.TemCode).ToList();
                // Each suffix goes through ToInt, then the highest is taken and one added;
                // DefaultIfEmpty(0) makes the first code 001. Example: with CA001 and CA007
                // stored, the maximum is 7 and the result is CA008. The "000" format pads to three
                // digits but does not cap, so 1000 gives CA1000.
                return prefix + (codes.Select(c => c.Substring(prefix.Length).ToInt()).DefaultIfEmpty(0).Max() + 1).ToString("000");
            }
        }

        /// <summary>
        /// 新增或修改面单模板（按 TemCode，标题必填）；ResultObject 为模板编号
        /// </summary>
        public static OperateResult UpdateErpLogisticPrintTem(ErpLogisticPrintTem tem, UserState user)
        {
            if (string.IsNullOrWhiteSpace(tem.Title))
                return new OperateResult { HasError = true, Message = "模板名称不允许为空" };
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Saves are keyed by TemCode, not PrintTemId: an existing code edits that template
                // and a new code inserts one. The creation fields are set only on insert.
                ErpLogisticPrintTem saved = db.ErpLogisticPrintTem.FirstOrDefault(t => t.TemCode == tem.TemCode);
                if (saved == null)
                {
                    saved = new ErpLogisticPrintTem { TemCode = tem.TemCode, CreateTime = DateTime.Now, Creator = user.User.RealName };
                    db.ErpLogisticPrintTem.Add(saved);
                }
                saved.TemPath = tem.TemPath;
                saved.TemType = tem.TemType;
                saved.IsCustom = tem.IsCustom;
                saved.LogisticCode = tem.LogisticCode;
                saved.PrintInterface = tem.PrintInterface;
                saved.Title = tem.Title;
                saved.Remark = tem.Remark;
                db.SaveChanges();
                // SaveChanges fills in PrintTemId for new rows.
                return new OperateResult { ResultObject = saved.PrintTemId };
            }
        }

        /// <summary>
        /// 删除面单模板，使用它的物流方式不再有该模板
        /// </summary>
        public static OperateResult DeleteErpLogisticPrintTem(int printTemId)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                ErpLogisticPrintTem tem = db.ErpLogisticPrintTem.Find(printTemId);
                if (tem == null)
                    return new OperateResult { HasError = true, Message = "面单模板不存在" };
                // Matching modes are cleared to the empty string, which ModeViewSql reports as
                // HasTemplete N. This happens in the same save as the delete.
                foreach (ErpLogisticMode mode in db.ErpLogisticMode.Where(m => m.AddressTemCode == tem.TemCode || m.DeclarationTemCode == tem.TemCode))
                {
                    if (mode.AddressTemCode == tem.TemCode) mode.AddressTemCode = "";
                    if (mode.DeclarationTemCode == tem.TemCode) mode.DeclarationTemCode = "";
                }
                db.ErpLogisticPrintTem.Remove(tem);
                db.SaveChanges();
                return new OperateResult();
            }
        }

        /// <summary>
        /// 把图片缩放为 width × height 的 JPEG（quality 为质量 0-100），源与目标可为同一文件
        /// </summary>
        public static bool GetPicThumbnail(string sourceFile, string destFile, int height, int width, int quality)
        {
            // The file is read fully into memory before decoding, so the source file is not held
            // open and destFile may be the same path.
            using (Image source = Image.FromStream(new MemoryStream(File.ReadAllBytes(sourceFile))))
            using (Bitmap thumbnail = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(thumbnail))
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    // The image is drawn to the full target size without keeping its aspect ratio,
                    // so a 400×300 source drawn at 100×100 is squeezed more horizontally than
                    // vertically.
                    g.DrawImage(source, 0, 0, width, height);
                }
                // First throws if no JPEG encoder is installed.
                ImageCodecInfo jpeg = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                EncoderParameters parameters = new EncoderParameters(1);
                // The JPEG Quality parameter takes a long value.
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
                thumbnail.Save(destFile, jpeg, parameters);
            }
            // Failures throw, so the method only ever returns true.
            return true;
        }

        #endregion

        #region 面单参数与数据

        /// <summary>
        /// 面单参数（ParamCode、ParamName），自定义模板以参数名称示意
        /// </summary>
        public static DataTable GetErpLogisticParamList()
        {
            DataTable table = new DataTable();
            table.Columns.Add("ParamCode", typeof(string));
            table.Columns.Add("ParamName", typeof(string));
            // Only the code and name of each parameter are copied, in OrderNo order.
            foreach (ErpLogisticParam param in GetCurrentLogisticParamList())
                table.Rows.Add(param.ParamCode, param.ParamName);
            return table;
        }

        public static List<ErpLogisticParam> GetCurrentLogisticParamList()
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                return db.ErpLogisticParam.OrderBy(p => p.OrderNo).ToList();
            }
        }

        /// <summary>
        /// 订单商品的报关信息（面单的商品参数）
        /// </summary>
        public static List<ProductLogisticEntity> GetProductLogisticList(int orderId)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Rows follow OrderDetailId, so products are listed in entry order, and the values
                // come from the order detail rather than the product record.
                return db.ErpOrderDetail.Where(d => d.OrderId == orderId).OrderBy(d => d.OrderDetailId).Select(d => new ProductLogisticEntity
                {
                    ProductSku = d.Sku, ProductDeclareCNName = d.DeclareCNName, ProductDeclareENName = d.DeclareENName,
                    ProductNum = d.Num, ProductDeclaredPrice = d.DeclaredPrice, ProductDeclareWeight = d.DeclareWeight
                }).ToList();
            }
        }

        /// <summary>
        /// 订单明细是否都已填写报关英文品名
        /// </summary>
        public static bool JudgeDeclarationlableIsThere(int orderId)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                var details = db.ErpOrderDetail.Where(d => d.OrderId == orderId).ToList();
                // An order with no details returns false, even though All on an empty list would
                // be true.
                return details.Count > 0 && details.All(d => !string.IsNullOrEmpty(d.DeclareENName));
            }
        }

        /// <summary>
        /// 订单各明细按商品默认报关信息的报关数据（DeclareCNName、DeclareENName，申报价值 DeclaredPrice、重量 DeclareWeight 为单件值乘数量）
        /// </summary>
        public static DataTable GetDefaultDeclarationlable(int orderId)
        {
            DataTable table = new DataTable();
            table.Columns.Add("DeclareCNName", typeof(string));
            table.Columns.Add("DeclareENName", typeof(string));
            table.Columns.Add("DeclaredPrice", typeof(decimal));
            table.Columns.Add("DeclareWeight", typeof(decimal));
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // The inner join drops details that have no matching product row, so the table can
                // have fewer rows than the order has details.
                var lines = from d in db.ErpOrderDetail
                            join p in db.ErpProduct on d.ProductId equals p.ProductId
                            where d.OrderId == orderId
                            orderby d.OrderDetailId
                            select new { p.DeclareCNName, p.DeclareENName, p.DeclaredPrice, p.DeclareWeight, d.Num };
                foreach (var line in lines.ToList())
                    table.Rows.Add(line.DeclareCNName, line.DeclareENName, line.DeclaredPrice * line.Num, line.DeclareWeight * line.Num);
            }
            return table;
        }

        #endregion
    }
}
