/*
 * Serves the pages and JSON endpoints for logistic modes and their print templates. Listing,
 * editing, status changes and deletion go to LogisticModeBiz. The two label actions build a
 * two-column DataTable of ParamCode/ParamName pairs from order data, replace tracking numbers with
 * Code128 barcode images embedded as base64 data URIs, and pass the table to the view with the
 * template's background image, its size and coordinates read from a sibling .xml file. Custom
 * templates keep that .jpg/.xml pair in a per-template folder under the enterprise path. Views get
 * their data only through ViewBag and models.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.IO;
using System.Web.Mvc;
using System.Drawing;
using Newtonsoft.Json;
using calrivan.entity.framework;
using calrivan.control;
using calrivan.entity.erp;
using calrivan.model.framework;
using calrivan.model.erp;
using calrivan.tools;
namespace calrivan.ui.erp.Controllers.erp
{
    public class LogisticModeController : BaseController
    {
        /// <summary>
        /// Lists logistic modes. Without logisticId the query list stays null and the search key is
        /// ignored, so all modes are paged; with it, only active modes of that logistic match and
        /// its code is exposed to the view. A POST from the search form gets only the results
        /// partial. A GET renders the full page with the logistic as model, which is an empty
        /// ErpLogistic when no logisticId is given.
        /// </summary>
        [UserRight(CheckRight = false)]
        public ActionResult Index(string txtSearchKey, int? logisticId, int pageIndex = 1, int pageSize = 20)
        {
            List<SQLQuery> queryList = null;
            var logisticList = LogisticBiz.GetLogisticList();
            ViewBag.LogisticList = logisticList;
            var logistic = new ErpLogistic();
            if (logisticId != null)
            {
                queryList = new List<SQLQuery>();
                queryList.Add(new SQLQuery("LogisticId = {0} AND SystemIsActive=1", logisticId + ""));
                logistic = LogisticBiz.GetLogisticInfoById(Convert.ToInt32(logisticId));
                if (!string.IsNullOrEmpty(txtSearchKey))
                {
                    // Single quotes are doubled so the key can sit inside the quoted LIKE pattern;
                    // the same term is matched against both LogisticMode and LogisticModeEN.
                    queryList.Add(new SQLQuery("(LogisticMode LIKE '%{0}%' OR LogisticModeEN LIKE '%{0}%')", txtSearchKey.Replace("'", "''")));
                }
                ViewBag.LogisticCode = logistic.LogisticCode;
            }
            var logisticModeList = LogisticModeBiz.GetLogisticModeList(queryList, pageIndex, pageSize, "");
            ViewBag.logisticModeList = logisticModeList;
            if (Request.HttpMethod == "POST")
                return PartialView("_logisticModeSearchPost", logisticModeList);
            return View(logistic);
        }

        /// <summary>
        /// 编辑物流方式
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet]
        public ActionResult Edit(int? id)
        {
            // A missing or zero id means a new mode. The parent logistic comes from the LogisticId
            // query string (Convert.ToInt32 turns an absent value into 0) and is copied into a
            // fresh view entity marked HasTemplete = "N".
            if (id == null || id == 0)
            {
                var logistic = LogisticBiz.GetLogisticInfoById(Convert.ToInt32(Request.QueryString["LogisticId"]));
                var temp = new LogisticModeViewEntity();
                temp.LogisticId = logistic.LogisticId;
                temp.LogisticName = logistic.LogisticName;
                temp.LogisticCode = logistic.LogisticCode;
                temp.HasTemplete = "N";
                return View(temp);
            }
            var logisticModeList = LogisticModeBiz.GetErpLogisticMode(id);
            return View(logisticModeList);
        }

        /// <summary>
        /// 编辑物流方式
        /// </summary>
        /// <param name="logisticModeViewEntity"></param>
        /// <returns></returns>
        [HttpPost]
        public JsonResult Edit(LogisticModeViewEntity logisticModeViewEntity)
        {
            var result = new OperateResult();
            // Serializing the view entity and reading it back as ErpLogisticMode copies every
            // property whose JSON name matches; properties found only on the view entity are
            // dropped.
            var temp = JsonConvert.DeserializeObject<ErpLogisticMode>(JsonConvert.SerializeObject(logisticModeViewEntity));
            result = LogisticModeBiz.SaveLogisticMode(temp, UserState);
            return Json(result);
        }

        /// <summary>
        /// 设置物流模板
        /// </summary>
        /// <param name="logisticModeId"></param>
        /// <param name="temCode"></param>
        /// <returns></returns>
        [HttpPost]
        [UserRight(CheckRight = false)]
        public JsonResult SetLogisticTem(int logisticModeId, int temType, string temCode, string printInterface,string addressPrintInterface, string declarationPrintInterface)
        {
            var result = LogisticModeBiz.SetLogisticTem(logisticModeId, temType, temCode, printInterface, addressPrintInterface, declarationPrintInterface);
            return Json(result);
        }

        /// <summary>
        /// 物流方式选择
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        public ActionResult SelectLogisticMode(int pageIndex = 1,string parentPageKey="",int pageSize=10)
        {
              // No filter is applied, so every mode is paged. An Ajax request, such as paging
              // inside the picker, gets the same view rendered as a partial, and parentPageKey is
              // handed back so the view can address its caller.
              List<SQLQuery> queryList =null;
            var model = LogisticModeBiz.QueryErpLogisticMode(queryList, pageIndex, pageSize, "");
            ViewBag.parentPageKey = parentPageKey;
            if (Request.IsAjaxRequest())
                return PartialView("SelectLogisticMode", model);
        
            return View(model);
        }

        /// <summary>
        /// 库存物流方式选择
        /// </summary>
        /// <param name="storeId"></param>
        /// <param name="logisticModeId"></param>
        /// <param name="orderId"></param>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        public ActionResult SelectLogisticModeStore(string callbackScript,int storeId = 0, int logisticModeId = 0, string orderId = "")
        {
            ViewBag.LogisticModeId = logisticModeId;
            ViewBag.StoreId = storeId;
            ViewBag.CallBackScript = callbackScript;

            // A delivery is looked up only when orderId is given, and it must match mode, store
            // and order together; orderId has to be numeric text for Convert.ToInt32.
            ErpDelivery data = null;
            using (EntityErpContainer db = new EntityErpContainer())
            {
                if (!string.IsNullOrEmpty(orderId))
                {
                    var id = Convert.ToInt32(orderId);
                    data = db.ErpDelivery.Where(w => w.LogisticModeId == logisticModeId && w.StoreId == storeId && w.OrderId == id).FirstOrDefault();
                }
            }
            // The view always receives a non-null ErpDelivery, empty when nothing matched or no
            // orderId was passed.
            if (data == null)
            {
                data = new ErpDelivery();
            }
            ViewBag.data = data;
            return View();
        }
        /// <summary>
        /// 设置更新物流方式状态
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public JsonResult UpdateLogisticModeState()
        {
            // A blank logisticList form value returns an error result without calling the business
            // layer.
            var param = GetRequestFormValue("logisticList");
            if (string.IsNullOrWhiteSpace(param))
            {
                return Json(new OperateResult() { HasError = true, Message = "参数丢失,请重新执行此操作" });
            }
            // The posted JSON array becomes a DataTable whose columns follow the JSON property
            // names, and that table is what UpdateLogisticModeState consumes.
            var _logisticList = JsonConvert.DeserializeObject<DataTable>(param);
            var result = LogisticModeBiz.UpdateLogisticModeState(UserState, _logisticList);
            return Json(result);
        }
        #region 打印物流方式

        /// <summary>
        /// 多个物流单位打印
        /// </summary>
        /// <param name="orderIds"></param>
        /// <param name="preview"></param>
        /// <returns></returns>
        [HttpGet]
        [UserRight(CheckRight = false)]
        public ActionResult PrintMultiplePage(string orderIds,int? preview)
        {
            // preview=1 renders the bare view without any order lookups.
            if (preview == 1)
            {
                return View();
            }
            // A lone "|" means no orders and is treated like an empty list, so the template file
            // checks are skipped and only the empty orderIdArray reaches the view.
            if ("|" == orderIds)
            {
                orderIds="";
            }
            if (string.IsNullOrEmpty(orderIds))
                orderIds = "";

            ViewBag.orderIdArray = orderIds;


            if (!string.IsNullOrEmpty(orderIds))
            {
                var orderIdArray = orderIds.Split('|');


                // Collects one flag per order whose mode has a declaration template: 1 if the
                // template image exists on disk, 0 if not. Orders whose mode has no
                // DeclarationTemCode add no entry.
                string declarationlableArrays = string.Empty;
                // Each pipe-separated part goes through Convert.ToInt32, so every part must be an
                // integer.
                foreach (var orderid in orderIdArray)
                {
                    int modeid = LogisticModeBiz.GetlogisticModeIdUseOrderId(Convert.ToInt32(orderid));
                    //拿到物流方式的实体类
                    var model = LogisticModeBiz.GetErpLogisticMode(modeid);

                    //判断物流方式是否存在，防止物流单位对应物流模板不存在，继续打印（绕过打印，界面上判断了）
                    if (!string.IsNullOrWhiteSpace(model.DeclarationTemCode))
                    {
                        var declarationlable = LogisticModeBiz.GetLogisticPrintTem(model.DeclarationTemCode);
                        if (System.IO.File.Exists(WebSite.WebPhysicalPath + declarationlable.TemPath))
                        {
                            declarationlableArrays += 1 + "|";
                        }
                        else
                        {
                            declarationlableArrays += 0 + "|";
                        }
                    }

                }
                if (!string.IsNullOrEmpty(declarationlableArrays))
                {
                    // Drops the trailing pipe. For three orders where the first template file
                    // exists, the second mode has no declaration template and the third file is
                    // missing, "1|0|" becomes "1|0".
                    declarationlableArrays = declarationlableArrays.Substring(0, declarationlableArrays.Length - 1);
                    ViewBag.declarationlableArrays = declarationlableArrays;
                }
            }

            return View();
        }
        /// <summary>
        /// 打印物流方式（地址）
        /// </summary>
        /// <param name="temCode"></param>
        /// <param name="orderId"></param>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        public ActionResult SetupLogisticMode(string temCode, string orderId)
        {
            
            // Builds address-label print data. With an orderId, the order's logistic row is turned
            // into ParamCode/ParamName pairs and enriched. Without one, the generic parameter list
            // is shown under the "Customize" code for previewing a template. The temCode argument
            // only matters in that preview case, because an order replaces it with its mode's
            // AddressTemCode.
            string logisticCode = string.Empty;
            string customerAgreement = string.Empty;
            DataTable data = new DataTable();

            // IsOrder stays true whenever an orderId was given, even if no logistic row came back.
            bool IsOrder = true;//判断有无同一批订单
            if (!string.IsNullOrEmpty(orderId))
            {
        
                var olist = OrderBiz.GetOrderLogisticByOrderIds(orderId, false);
                if (olist.Rows.Count > 0)
                {
                    data.Columns.Add("ParamCode", Type.GetType("System.String"));
                    data.Columns.Add("ParamName", Type.GetType("System.String"));

                    // Only the first row is used. A row with columns RecipientName and
                    // RecipientPhone becomes two rows: (RecipientName, its value) and
                    // (RecipientPhone, its value).
                    for (int i = 0; i < olist.Columns.Count; i++)
                    {
                        data.Rows.Add(olist.Columns[i].ColumnName, olist.Rows[0][i].ToString());
                    }
                }
            }
            else
            {
                IsOrder = false;
                data = LogisticModeBiz.GetErpLogisticParamList();
                logisticCode = "Customize";
            }
            if (IsOrder)
            { 
                // The mode is resolved from the order itself, then its parent logistic, whose code
                // selects logistic-specific parameters here and in LogisticParam.
                int logisticModeId = LogisticModeBiz.GetlogisticModeIdUseOrderId(int.Parse(orderId));
                //拿到物流方式的实体类
                var model = LogisticModeBiz.GetErpLogisticMode(logisticModeId);

                //拿到物流的实体类
                var logistic = LogisticBiz.GetLogisticInfoById(model.LogisticId);
                logisticCode = logistic.LogisticCode;

                //打印地址模板
                //Logistic Label
                temCode = model.AddressTemCode;
                //电子面单打印时=模拟打印是Addresslabel，打印同样生成图
                string pic1 = data.AsEnumerable().Where(p => p.Field<string>("ParamCode") == "RecipientMobilePhone").ToList()[0][1].ToString();
                string pic2 = data.AsEnumerable().Where(p => p.Field<string>("ParamCode") == "RecipientPhone").ToList()[0][1].ToString();
                // The printed phone is the mobile number, or the landline when the mobile is
                // empty. When both exist and the landline is longer than 5 characters they are
                // joined by two spaces, so "12345678" and "87654321" give "12345678  87654321",
                // while a landline "123" leaves the mobile alone.
                string pic1Code = pic1;
                if (pic1==""||pic1==null)
                {
                    pic1Code = pic2;
                }
                else
                {
                    if (pic2!=null&&pic2.Length>5)
                    pic1Code = pic1Code+"  "+pic2;
                }

                //物流跟踪号
                var vpic2 = data.AsEnumerable().Where(p => p.Field<string>("ParamCode") == "LogisticTransitNoPic").ToList();
                // The tracking value is LogisticTransitNoPic, falling back to LogisticOrderNo when
                // empty. Both parameter rows must be present, since the lists are indexed at [0].
                var vpic1 = data.AsEnumerable().Where(p => p.Field<string>("ParamCode") == "LogisticOrderNo").ToList();
                string pic2Code = vpic2[0][1].ToString();
                pic2Code = pic2Code == "" ? vpic1[0][1].ToString() : pic2Code;


                // Rewrites three rows in place: the barcode row, the plain tracking number and the
                // combined phone.
                for (int i = 0; i < data.Rows.Count; i++)
                {
                    if (data.Rows[i]["ParamCode"].ToString() == "LogisticTransitNoPic")
                    {
                        // The barcode branch tests the row's own value. When LogisticTransitNoPic
                        // is empty the row gets the "not found" text, so the LogisticOrderNo
                        // fallback reaches the LogisticTransitNo row but never the barcode.
                        if (!string.IsNullOrEmpty(data.Rows[i]["ParamName"].ToString()))
                        {
                            // The Code128 image is saved as JPEG into memory and inlined as a
                            // base64 data URI, so the view can place it like any other parameter
                            // without a separate image file.
                            Code128Helper _pic2 = new Code128Helper();
                            _pic2.ValueFont = new Font("宋体", 20);
                            Bitmap img = _pic2.GetCodeImage(pic2Code, Code128Helper.Encode.Code128);
                            MemoryStream ms = new MemoryStream();
                            img.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                            // ms.Length is the number of JPEG bytes written; the position is reset
                            // to 0 so the whole image is read back before the stream is closed.
                            byte[] bt = new byte[ms.Length];
                            ms.Position = 0;
                            ms.Read(bt, 0, (int)ms.Length);
                            ms.Close();
                            string convertString = Convert.ToBase64String(bt);
                            data.Rows[i]["ParamName"] = "<img src='data:image/jpeg;base64," + convertString + "'>";
                        }
                        else
                            data.Rows[i]["ParamName"] = "物流跟踪号未存在";
                    }

                    if (data.Rows[i]["ParamCode"].ToString() == "LogisticTransitNo")
                    {
                        data.Rows[i]["ParamName"] = pic2Code;
                    }

                    if (data.Rows[i]["ParamCode"].ToString() == "RecipientMobilePhone")
                    {
                        data.Rows[i]["ParamName"] = pic1Code;
                    }
                }

                // 增加订单序列号
                data.Rows.Add("CustomerAgreement", model.CustomerAgreement);

                // Only YANWEN gets extra parameters. GetYANWENParam returns the table that
                // replaces data, built from the mode code and the logistic's LogisticColumn6.
                if (logisticCode == "YANWEN")
                {
                    data = SomeLogisticPrintParamBiz.GetYANWENParam(data, logisticCode, model.LogisticModeCode, logistic.LogisticColumn6);
                }
            }

            // The data table, coordinates and parameter groups reach ViewBag only when temCode is
            // set and the template exists; otherwise the view gets none of them.
            if (!string.IsNullOrWhiteSpace(temCode))
            {
                var logisticTem = LogisticModeBiz.GetLogisticPrintTem(temCode);
                if (logisticTem != null)
                {
                    string imgAddr = WebSite.WebPhysicalPath + logisticTem.TemPath;
                    // The coordinate file shares the image path with its extension swapped at the
                    // last dot, e.g. "x/T1/T1.jpg" gives "x/T1/T1.xml".
                    string xmlAddr = WebSite.WebPhysicalPath + logisticTem.TemPath.Substring(0, logisticTem.TemPath.LastIndexOf('.')) + ".xml";
                    if (System.IO.File.Exists(imgAddr))
                    {
                        ViewBag.PicAddr = WebSite.WebRootPath + logisticTem.TemPath;
                        //得到背景图实际宽高
                        Image img = Image.FromFile(imgAddr);
                        ViewBag.intWidth = img.Width;
                        ViewBag.intHeight = img.Height;
                        img.Dispose();
                    }
                    else
                    {
                        ViewBag.PicAddr = "";
                    }
                    string xmlStr = string.Empty;
                    string coord = "";
                    if (System.IO.File.Exists(xmlAddr))
                        coord = XmlHelper.ReadXml(xmlAddr);
                    if (!string.IsNullOrEmpty(coord))
                    {
                        // Keeps the text after the first colon minus the final character and wraps
                        // it in brackets. For {"Tem":null} that is "null", giving "[null]", which
                        // means no coordinates.
                        string subCoord = "[" + coord.Substring(coord.IndexOf(":") + 1, coord.Length - coord.IndexOf(":") - 2) + "]";
                        if (subCoord == "[null]")
                            xmlStr = "";
                        else
                        {
                            xmlStr = subCoord;
                            if (!string.IsNullOrEmpty(orderId) && IsOrder) //动态获取赋值商品信息
                            {
                                // Product rows are merged only for real orders and only when at
                                // least one product has an English declaration name.
                                var productlist = LogisticModeBiz.GetProductLogisticList(int.Parse(orderId));
                                bool IsDeclarationlable = false;
                                for (int j = 0; j < productlist.Count(); j++)
                                {
                                    if (!string.IsNullOrEmpty(productlist[j].ProductDeclareENName))
                                    {
                                        IsDeclarationlable = true;
                                    }
                                }
                                if (IsDeclarationlable)
                                {
                                    if (productlist != null && productlist.Count > 0)
                                    {
                                        // The product list round-trips through JSON into a
                                        // DataTable, so its columns are the product property names
                                        // and can be matched against ParamCode.
                                        DataTable _datatable = JsonConvert.DeserializeObject<DataTable>(JsonConvert.SerializeObject(productlist));
                                        // Every parameter row whose code equals a product column
                                        // gets one <tr><td> cell per product appended to its
                                        // value. With products "Cup" and "Pen",
                                        // ProductDeclareENName becomes its old value followed by
                                        // <tr><td>Cup</td></tr><tr><td>Pen</td></tr>.
                                        for (int i = 0; i < data.Rows.Count; i++)
                                        {
                                            for (int j = 0; j < _datatable.Rows.Count; j++)
                                            {
                                                for (int k = 0; k < _datatable.Columns.Count; k++)
                                                {
                                                    if (data.Rows[i]["ParamCode"].ToString().Equals(_datatable.Columns[k].ColumnName))
                                                    {
                                                        data.Rows[i]["ParamName"] = data.Rows[i]["ParamName"] + "<tr><td>" + _datatable.Rows[j][k].ToString() + "</td></tr>"; ;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // Rows that received product cells are wrapped in a <table>,
                                    // so any value they held before sits inside the table ahead of
                                    // the cells.
                                    for (int i = 0; i < data.Rows.Count; i++)
                                    {
                                        if (data.Rows[i]["ParamName"].ToString().Contains("<tr><td>"))
                                        {
                                            data.Rows[i]["ParamName"] = "<table>" + data.Rows[i]["ParamName"] + "</table>";
                                        }
                                    }
                                }

                            }
                        }
                    }

                    // LogisticParam runs last so the parameter groups match the logistic code
                    // resolved above: the order's logistic, or "Customize" for a preview.
                    ViewBag.datatable = data;
                    //物流坐标:地址
                    ViewBag.LogisticsCoordinates = xmlStr;

                    ViewBag.TextSize = XmlHelper.ReadXmlTextSize(xmlAddr);
                    //读取订单物流方式下所有物流参数列表
                    LogisticParam(logisticCode);
                }
            }
           
            return View();
        }

        /// <summary>
        ///   打印物流方式（报关）
        /// </summary>
        /// <param name="temCode"></param>
        /// <param name="orderId"></param>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        public ActionResult SetDeclarationlable(string temCode, string orderId)
        {
            // Builds declaration-label print data along the same path as SetupLogisticMode, with
            // customs fields added. For an order, temCode is replaced by the mode's
            // DeclarationTemCode.
            string logisticCode = string.Empty;
            string customerAgreement = string.Empty;
            DataTable data = new DataTable();

            bool IsOrder = true;//判断有无同一批订单
            if (!string.IsNullOrEmpty(orderId))
            {
                // When JudgeDeclarationlableIsThere reports false, default declaration values are
                // derived from the order; otherwise the order's stored logistic row is used as is.
                if (!LogisticModeBiz.JudgeDeclarationlableIsThere(int.Parse(orderId)))
                {
                    var olist = LogisticModeBiz.GetDefaultDeclarationlable(int.Parse(orderId));
                    if (olist!=null&&olist.Rows.Count > 0)
                    {
                        data.Columns.Add("ParamCode", Type.GetType("System.String"));
                        data.Columns.Add("ParamName", Type.GetType("System.String"));
                        decimal DataDeclaredPrice = 0;
                        decimal DataDeclareWeight = 0;

                        // Each column of the first row becomes a "Delivery"-prefixed parameter.
                        // Price and weight are also summed over every row: prices 3.5 and 2 give
                        // DeliveryDeclaredPrice "3.5" and DeliveryDeclaredTotalPrice "5.5".
                        for (int i = 0; i < olist.Columns.Count; i++)
                        {

                            if (olist.Columns[i].ColumnName == "DeclaredPrice")
                            {
                                // The cell is unboxed as decimal, so DeclaredPrice and
                                // DeclareWeight must hold decimal values; a zero prints as an
                                // empty string.
                                data.Rows.Add("Delivery" + olist.Columns[i].ColumnName, ((decimal)olist.Rows[0][i] == 0 ? "" : olist.Rows[0][i].ToString()));
                                for (int j = 0; j < olist.Rows.Count; j++)
                                {
                                    DataDeclaredPrice = DataDeclaredPrice + (decimal)olist.Rows[j][i];
                                }

                            }
                            else if (olist.Columns[i].ColumnName == "DeclareWeight")
                            {
                                data.Rows.Add("Delivery" + olist.Columns[i].ColumnName, ((decimal)olist.Rows[0][i] == 0 ? "" : olist.Rows[0][i].ToString()));
                                for (int j = 0; j < olist.Rows.Count; j++)
                                {
                                    DataDeclareWeight = DataDeclareWeight + (decimal)olist.Rows[j][i];
                                }

                            }
                            else if (olist.Columns[i].ColumnName == "DeclareENName")
                            {
                                // DeclareENName is skipped here because the English name is
                                // emitted as DeliveryDeclareENNameAndNumber below.
                                continue;
                            }
                            else
                            {
                                data.Rows.Add("Delivery" + olist.Columns[i].ColumnName, olist.Rows[0][i].ToString());
                            }

                        }
                        // Totals of zero also print as empty strings.
                        data.Rows.Add("DeliveryDeclareTotalWeight", (DataDeclareWeight == 0 ? "" : DataDeclareWeight.ToString()));
                        data.Rows.Add("DeliveryDeclaredTotalPrice", (DataDeclaredPrice == 0 ? "" : DataDeclaredPrice.ToString() ));
                        // The parcel type is always marked with a check mark.
                        data.Rows.Add("DeliveryDeclareParcelType", "√");
                        data.Rows.Add("DeliveryDeclareENNameAndNumber", olist.Rows[0]["DeclareENName"].ToString());
                        data.Rows.Add("DeliveryDeclareCNNameAndNumber", olist.Rows[0]["DeclareCNName"].ToString());

                    }
                }
                else
                {
                    var olist = OrderBiz.GetOrderLogisticByOrderIds(orderId, false);
                    if (olist.Rows.Count > 0)
                    {
                        data.Columns.Add("ParamCode", Type.GetType("System.String"));
                        data.Columns.Add("ParamName", Type.GetType("System.String"));

                        for (int i = 0; i < olist.Columns.Count; i++)
                        {
                            data.Rows.Add(olist.Columns[i].ColumnName, olist.Rows[0][i].ToString());
                        }
                        data.Rows.Add("DeliveryDeclareParcelType", "√");
                        // Name and quantity are joined with "*", so "Cup" with DeliveryNum 2
                        // prints "Cup*2".
                        data.Rows.Add("DeliveryDeclareENNameAndNumber", olist.Rows[0]["DeliveryDeclareENName"].ToString() + "*" + olist.Rows[0]["DeliveryNum"].ToString());
                        data.Rows.Add("DeliveryDeclareCNNameAndNumber", olist.Rows[0]["DeliveryDeclareCNName"].ToString() + "*" + olist.Rows[0]["DeliveryNum"].ToString());
                    }
                }
                
            }
            else
            {
                IsOrder = false;
                data = LogisticModeBiz.GetErpLogisticParamList();
                logisticCode = "Customize";
            }
            if (IsOrder)
            {
                int logisticModeId = LogisticModeBiz.GetlogisticModeIdUseOrderId(int.Parse(orderId));
                //拿到物流方式的实体类
                var model = LogisticModeBiz.GetErpLogisticMode(logisticModeId);

                //拿到物流的实体类
                var logistic = LogisticBiz.GetLogisticInfoById(model.LogisticId);
                logisticCode = logistic.LogisticCode;

                // A stored order overrides any temCode passed in with its mode's declaration
                // template.
                temCode = model.DeclarationTemCode;
                string addresslabelcode = string.Empty;
                for (int i = 0; i < data.Rows.Count; i++)
                {
                    if (data.Rows[i]["ParamCode"].ToString() == "LogisticNoPic")
                    {

                        if (!string.IsNullOrEmpty(data.Rows[i]["ParamName"].ToString()))
                        {
                            Code128Helper _pic2 = new Code128Helper();
                            _pic2.ValueFont = new Font("宋体", 20);
                            // Commas and pipes are removed before encoding, so "AB12,CD|34"
                            // becomes the barcode value "AB12CD34".
                            Bitmap img = _pic2.GetCodeImage(data.Rows[i]["ParamName"].ToString().Replace(",", "").Replace("|", ""), Code128Helper.Encode.Code128);
                            MemoryStream ms = new MemoryStream();
                            img.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                            byte[] bt = new byte[ms.Length];
                            ms.Position = 0;
                            ms.Read(bt, 0, (int)ms.Length);
                            ms.Close();
                            string convertString = Convert.ToBase64String(bt);
                            data.Rows[i]["ParamName"] = "<img src='data:image/jpeg;base64," + convertString + "'>";
                        }
                        else
                            data.Rows[i]["ParamName"] = "物流跟踪号未存在";
                    }
                    // For SunYou56 the order number gets the "HKSUY" prefix and is kept in
                    // addresslabelcode for the barcode added after this loop.
                    if (logistic.LogisticCode == "SunYou56" && data.Rows[i]["ParamCode"].ToString() == "OrderNo")
                    {
                        addresslabelcode = "HKSUY" + data.Rows[i]["ParamName"].ToString();
                        data.Rows[i]["ParamName"] = addresslabelcode;
                    }


                }
                // Only the first detail line of the order supplies the Product* parameters, with
                // the same name*quantity format as above.
                using (var db = new EntityErpContainer())
                {
                    int iorderId = Convert.ToInt32(orderId);
                    var datalist = db.ErpOrderDetail.Where(p => p.OrderId == iorderId).FirstOrDefault();
                    if (datalist != null)
                    {
                        data.Rows.Add("ProductDeclaredPrice", datalist.DeclaredPrice);
                        data.Rows.Add("ProductDeclareWeight", datalist.DeclareWeight);
                        data.Rows.Add("ProductDeclareENName", datalist.DeclareENName);
                        data.Rows.Add("ProductNum", datalist.Num);
                        data.Rows.Add("ProductDeclareENNameAndNumber", datalist.DeclareENName + "*" + datalist.Num);
                        data.Rows.Add("ProductDeclareCNNameAndNumber", datalist.DeclareCNName + "*" + datalist.Num);

                    }
                }
                // This switch runs after the loop, so addresslabelcode is already set for
                // SunYou56; it stays empty when no OrderNo row exists.
                switch (logistic.LogisticCode)
                {
                    case "SunYou56":
                        data.Rows.Add("OrderNoPic", SomeLogisticPrintParamBiz.CreateCode(addresslabelcode));
                        break;
                    case "YANWEN":
                        data = SomeLogisticPrintParamBiz.GetYANWENParam(data, logistic.LogisticCode, model.LogisticModeCode, logistic.LogisticColumn6);
                        break;
                }
            }

            if (!string.IsNullOrWhiteSpace(temCode))
            {
                var logisticTem = LogisticModeBiz.GetLogisticPrintTem(temCode);
                if (logisticTem != null)
                {
                    string imgAddr = WebSite.WebPhysicalPath + logisticTem.TemPath;
                    string xmlAddr = WebSite.WebPhysicalPath + logisticTem.TemPath.Substring(0, logisticTem.TemPath.LastIndexOf('.')) + ".xml";
                    if (System.IO.File.Exists(imgAddr))
                    {
                        ViewBag.PicAddr = WebSite.WebRootPath + logisticTem.TemPath;
                        //得到背景图实际宽高
                        Image img = Image.FromFile(imgAddr);
                        ViewBag.intWidth = img.Width;
                        ViewBag.intHeight = img.Height;
                        img.Dispose();
                    }
                    else
                    {
                        ViewBag.PicAddr = "";
                    }
                    string xmlStr = string.Empty;
                    string coord = "";
                    if (System.IO.File.Exists(xmlAddr))
                        coord = XmlHelper.ReadXml(xmlAddr);

                    // Coordinates and product tables are derived as in SetupLogisticMode; an empty
                    // or "[null]" coordinate string leaves xmlStr empty and skips the product
                    // merge.
                    if (string.IsNullOrEmpty(coord))
                        xmlStr = "";
                    else
                    {
                        string subCoord = "[" + coord.Substring(coord.IndexOf(":") + 1, coord.Length - coord.IndexOf(":") - 2) + "]";
                        if (subCoord == "[null]")
                            xmlStr = "";
                        else
                        {
                            xmlStr = subCoord;
                            if (!string.IsNullOrEmpty(orderId) && IsOrder) //动态获取赋值商品信息
                            {
                                var productlist = LogisticModeBiz.GetProductLogisticList(int.Parse(orderId));
                                bool IsDeclarationlable = false;
                                for (int j=0 ;j<productlist.Count();j++)
                                {
                                    if (!string.IsNullOrEmpty(productlist[j].ProductDeclareENName))
                                    {
                                        IsDeclarationlable = true;
                                    }
                                }
                                if (IsDeclarationlable)
                                {
                                    if (productlist != null&&productlist.Count>0)
                                    {
                                        DataTable _datatable = JsonConvert.DeserializeObject<DataTable>(JsonConvert.SerializeObject(productlist));
                                        for (int i = 0; i < data.Rows.Count; i++)
                                        {
                                            for (int j = 0; j < _datatable.Rows.Count; j++)
                                            {
                                                for (int k = 0; k < _datatable.Columns.Count; k++)
                                                {
                                                    if (data.Rows[i]["ParamCode"].ToString().Equals(_datatable.Columns[k].ColumnName))
                                                    {
                                                        data.Rows[i]["ParamName"] = data.Rows[i]["ParamName"] + "<tr><td>" + _datatable.Rows[j][k].ToString() + "</td></tr>"; ;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    for (int i = 0; i < data.Rows.Count; i++)
                                    {
                                        if (data.Rows[i]["ParamName"].ToString().Contains("<tr><td>"))
                                        {
                                            data.Rows[i]["ParamName"] = "<table>" + data.Rows[i]["ParamName"] + "</table>";
                                        }
                                    }
                                }

                            }
                        }
                    }

                    // As with the address label, the data and coordinates reach ViewBag only when
                    // a template was found.
                    ViewBag.datatable = data;
                    //物流坐标:地址
                    ViewBag.LogisticsCoordinates = xmlStr;
                    ViewBag.TextSize = XmlHelper.ReadXmlTextSize(xmlAddr);
                    //读取订单物流方式下所有物流参数列表
                    LogisticParam(logisticCode);
                }
            }
            return View();
        }
        #endregion

        #region 自定义打印物流方式

        /// <summary>
        /// 自定义物流打印模式
        /// </summary>
        /// <param name="temId"></param>
        /// <param name="temType"></param>
        /// <returns></returns>
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public ActionResult CustomTemplate(int? temId, int temType)
        {
            // Opens the template designer. The current user's temporary template folder is cleared
            // first, then the full parameter list and, for an existing template, its background
            // and coordinates are loaded.
            string rootFolder = "";
            UserBiz.DeleteUserTemFolder(UserState.User.UserId, rootFolder);
            var data = new DataTable();
            var modle = new ErpLogisticPrintTem();
            if (temId != null && temId != 0)
            {
                modle = LogisticModeBiz.GetErpLogisticPrintTem(temId);
            }
            data = LogisticModeBiz.GetErpLogisticParamList();
            // For a new template TemPath is unset, so imgAddr is just the web root folder;
            // File.Exists is false for a folder and PicAddr ends up empty.
            var imgAddr = WebSite.WebPhysicalPath + modle.TemPath;
            // Only a ".jpg" extension is swapped for ".xml"; other image types yield no coordinate
            // file.
            var xmlAddr = imgAddr.Replace(".jpg", ".xml");
            if (System.IO.File.Exists(imgAddr))
            {
                // A fresh GUID query string makes the browser fetch the current image rather than
                // a cached copy after a re-save.
                ViewBag.PicAddr = WebSite.WebRootPath + modle.TemPath + "?id=" + Guid.NewGuid().ToString("N");
                //得到背景图真实的宽高
                var img = Image.FromFile(imgAddr);
                ViewBag.intWidth = img.Width;
                ViewBag.intHeight = img.Height;
                img.Dispose();
            }
            else
            {
                ViewBag.PicAddr = "";
            }
            //赋默认值
            if (temId == null || temId == 0)
            {
                modle.IsCustom = true;
                modle.TemType = (EnumLogisticPrintTemType)(short)temType;
                modle.LogisticCode = "Customize";
                modle.PrintInterface = "SuMool";
            }
            var xmlStr = string.Empty;
            var coord = "";
            if (!string.IsNullOrEmpty(xmlAddr) && System.IO.File.Exists(xmlAddr))
            {
                coord = XmlHelper.ReadXml(xmlAddr);
            }

            if (string.IsNullOrEmpty(coord))
                xmlStr = "";
            else
            {
                // Same extraction as in the print actions: text after the first colon minus the
                // last character, bracketed, with "[null]" meaning no coordinates.
                var subCoord = "[" + coord.Substring(coord.IndexOf(":") + 1, coord.Length - coord.IndexOf(":") - 2) + "]";
                if (subCoord == "[null]")
                    xmlStr = "";
                else
                {
                    xmlStr = subCoord;
                }
            }
            ViewBag.datatable = data;
            //物流坐标:地址
            ViewBag.LogisticsCoordinates = xmlStr;
            ViewBag.TextSize = XmlHelper.ReadXmlTextSize(xmlAddr);
            LogisticParam(modle.LogisticCode);
            return View(modle);
        }

        /// <summary>
        ///物流面单自定义模式保存
        /// </summary>
        /// <param name="submitStr"></param>
        /// <returns></returns>
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult SaveCustomTemplate(string submitStr)
        {
            // Saves a designed template: the background is resized into the template's folder, the
            // coordinates go into the sibling xml file and the record is stored. Markup is
            // accepted in the posted values because ValidateInput is off.
            var result = new OperateResult();
            var temStr = GetRequestFormValue("logisticPrintTem");
            var temModel = JsonConvert.DeserializeObject<ErpLogisticPrintTem>(temStr);
            var addrCoord = submitStr;
            var textSize = GetRequestFormValue("textSize");
            var imgSrc = GetRequestFormValue("imgSrc");
            var imgWidth = GetRequestFormValue("imgWidth");
            var imgHeight = GetRequestFormValue("imgHeight");
            // Address templates live under "addresslabel", every other type under
            // "declarationlable".
            string rootFolder = "declarationlable";
            if (temModel.TemType==EnumLogisticPrintTemType.Address)
            {
                rootFolder = "addresslabel";
            }
            // A new template receives its code from GetNextCustomizeTemCode for its type before
            // any path is built.
            if (string.IsNullOrWhiteSpace(temModel.TemCode))
            {
                temModel.TemCode = LogisticModeBiz.GetNextCustomizeTemCode((int)temModel.TemType);
            }
            // For code C1 the files become <enterprise>/addresslabel/C1/C1.jpg and C1.xml, so each
            // template owns one folder named after its code.
            string newFolder = WebSite.EnterpricePhysicalPath + "/" + rootFolder + "/" + temModel.TemCode;
            var sourceAddr = WebSite.WebPhysicalPath + StringHelper.FormatSlashToBackslash(imgSrc);
            var destAddr = StringHelper.FormatSlashToBackslash(newFolder + "/" + temModel.TemCode + ".jpg");

            // With no imgSrc nothing is written and the result comes back empty without an error.
            if (!string.IsNullOrEmpty(imgSrc))
            {
                //1.创建属于该模板的物理文件夹
                if (!Directory.Exists(newFolder))
                {
                    FileOperate.CreateDirectory(newFolder);
                }
                //2.替换模板背景图,重新绘制并剪裁生成新的图，删除原图

                if (FileOperate.IsExistFile(sourceAddr))
                {
                    try
                    {
                        // An older image at the destination is made writable and deleted first,
                        // unless it is the same file as the source.
                        if (FileOperate.IsExistFile(destAddr) && destAddr != sourceAddr)
                        {
                            if (System.IO.File.GetAttributes(destAddr).ToString().IndexOf("ReadOnly") != -1)
                            {
                                System.IO.File.SetAttributes(destAddr, FileAttributes.Normal);
                            }
                            GC.Collect();
                            FileOperate.DeleteFile(destAddr);
                        }
                        GC.Collect();
                        // Height and width arrive as text and go through double before int, so
                        // "300.5" rounds to 300 and "301.5" to 302 (Convert.ToInt32 rounds halves
                        // to even).
                        LogisticModeBiz.GetPicThumbnail(sourceAddr, destAddr, Convert.ToInt32(Convert.ToDouble(imgHeight)), Convert.ToInt32(Convert.ToDouble(imgWidth)), 100);
                    }
                    catch (Exception e)
                    {
                        // The exception is recorded, but the xml and database steps below still
                        // run, and only the error branch further down touches HasError again.
                        result.HasError = true;
                        result.Message = e.Message;
                    }
                }
                //3.创建属于该模板的坐标xml文件，参数为：[物流方式]:[物流参数代码英文名1]_[x坐标]_[y坐标](*[物流参数代码英文名2]_[x坐标]_[y坐标])，物流方式为：其模板code（物流方式+模板类型）
                var xmlAddr = newFolder + "/" + temModel.TemCode + ".xml";
                // A new xml file gets the coordinates and text size. An existing one is made
                // writable, its child nodes removed, and the new coordinates added only if that
                // removal succeeded and coordinates were sent.
                if (!System.IO.File.Exists(xmlAddr))
                {
                    XmlHelper.CreateXmlFile(xmlAddr);
                    XmlHelper.AddChildNode(xmlAddr, addrCoord,textSize);

                }
                else//修改
                {
                    if (System.IO.File.GetAttributes(xmlAddr).ToString().IndexOf("ReadOnly") != -1)
                    {
                        System.IO.File.SetAttributes(xmlAddr, FileAttributes.Normal);
                    }
                    if (XmlHelper.DelteChildNode(xmlAddr))
                    {
                        if (!string.IsNullOrEmpty(addrCoord))
                        {
                            XmlHelper.AddChildNode(xmlAddr, addrCoord,textSize);
                        }
                    }
                }

                var modTem = temModel;
                // The stored path drops the first character of the enterprise virtual path; the
                // print and designer actions later prefix TemPath with WebPhysicalPath or
                // WebRootPath.
                modTem.TemPath = WebSite.EnterpriceVirtualPath.Substring(1) + "/" + rootFolder + "/" + temModel.TemCode + "/" + temModel.TemCode + ".jpg";
                modTem.Remark = modTem.Title;
                modTem.LogisticCode = "Customize";
                // The template record is saved with Remark copied from Title and the code forced
                // to "Customize".
                var modelResult = LogisticModeBiz.UpdateErpLogisticPrintTem(temModel, UserState);

                if (modelResult.HasError)
                {
                    result.HasError = true;
                    result.Message = modelResult.Message;
                }
                else
                {
                    result.ResultObject = modelResult.ResultObject;
                }
            }
            return Json(result);
        }


        /// <summary>
        /// 上传物流模板
        /// </summary>
        /// <param name="fileData"></param>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        public ActionResult UploadTemplatePic(HttpPostedFileBase fileData)
        {
            // Stores an uploaded background image and reports its file name and pixel size.
            OperateResult result = new OperateResult();
            try
            {
                if (fileData == null || fileData.ContentLength < 1)
                {
                    result.HasError = true;
                    result.Message = "未发现上传的文件.";
                    return Json(result);
                }

                var targetFolder = HttpContext.Request.Form["targetFolder"];
                var isRename = HttpContext.Request.Form["isRename"];
                // A target folder outside the web root, or none at all, is replaced with the
                // current user's temporary template folder.
                if (string.IsNullOrWhiteSpace(targetFolder) || !IsUnderFolder(targetFolder, WebSite.WebPhysicalPath))
                    targetFolder = UserBiz.GetUserTemFolder(UserState.User.UserId, "");
                var fileName = fileData.FileName;
                var fileExt = Path.GetExtension(fileName);

                // The extension test is case-sensitive, so ".JPG" or ".PNG" are rejected.
                if (fileExt.Equals(".jpg") || fileExt.Equals(".png") || fileExt.Equals(".bmp"))
                {
                    FileOperate.CreateDirectory(targetFolder);
                    // A GUID file name avoids collisions and ignores the client's file name,
                    // keeping only its extension.
                    var name = Guid.NewGuid().ToString("N") + fileExt;
                    var contentType = fileData.ContentType;
                    var contentLength = fileData.ContentLength;
                    fileData.SaveAs(Path.Combine(targetFolder, name));

                    result.PutValue("FileName", name);

                    // The size is read back from the saved file and returned with a "px" suffix
                    // for the designer.
                    var img = System.Drawing.Image.FromFile(Path.Combine(targetFolder, name));
                    result.PutValue("ImageWidth", img.Width + "px");
                    result.PutValue("ImageHeight", img.Height + "px");
                    img.Dispose();
                }
                else
                {
                    result.HasError = true;
                    result.Message = "上传的图片格式不正确.";
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return Json(result);
        }
        /// <summary>
        /// 设置刷新物流方式(一键更新)
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public ActionResult RefreshlogisticModel(int? logisticId=0)
        {
            // logisticId defaults to 0, which is passed on to RefreshlogisticModel unchanged.
            OperateResult result=new OperateResult();

            result = LogisticModeBiz.RefreshlogisticModel(logisticId.Value,UserState);
                   
            return Json(result);
            
        }
        /// <summary>
        /// 删除自定义物流模板
        /// </summary>
        /// <param name="tempId"></param>
        /// <param name="imgAddr"></param>
        /// <returns></returns>
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public ActionResult DeleteCustomTemplate(int tempId ,string imgAddr)
        {
            // imgAddr is relative to the application root; its folder is the template folder built
            // by SaveCustomTemplate.
            var destinAddr = System.Web.HttpRuntime.AppDomainAppPath + imgAddr;
            var destinFolder = Path.GetDirectoryName(destinAddr);
            var result = new OperateResult();
            // The database record is deleted first, and files are touched only when that
            // succeeded.
            result = LogisticModeBiz.DeleteErpLogisticPrintTem(tempId);
            if (result!=null)
            {
                if (!result.HasError)
                {
                    try
                    {
                        // Files are removed only when the image's folder lies inside the
                        // enterprise folder; the jpg, its xml and then the whole folder are
                        // deleted.
                        if (!string.IsNullOrEmpty(imgAddr) && IsUnderFolder(destinFolder, WebSite.EnterpricePhysicalPath))
                        {
                            if (System.IO.File.Exists(destinAddr))
                            {
                                System.IO.File.Delete(destinAddr);
                            }
                            //同时删除xml
                            if (System.IO.File.Exists(destinAddr.Replace(".jpg", ".xml")))
                            {
                                System.IO.File.Delete(destinAddr.Replace(".jpg", ".xml"));
                            }

                            if (System.IO.Directory.Exists(destinFolder))
                            {
                                System.IO.DirectoryInfo d = new DirectoryInfo(destinFolder);
                                d.Delete(true);
                            }
                        }
                    }
                    catch (Exception ex) { result = ex.ToOperateResult(); }
                    finally { GC.Collect(); }
                }
            }
            else
            {
                // A null result from the business layer is replaced by an empty result so the
                // client always gets JSON.
                result = new OperateResult();
            }
            return Json(result);
        }
        #endregion

        /// <summary>
        /// 删除物流方式
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        [HttpPost]
        public JsonResult Delete()
        {
            // A missing LogisticModeId returns an error result; otherwise it must be an integer.
            var id = GetRequestFormValue("LogisticModeId");
            if (string.IsNullOrEmpty(id))
            {
                return Json(new OperateResult() { HasError = true, Message = "参数丢失,请重新执行此操作" });
            }
           var result= LogisticModeBiz.DeleteLogisticMode(Convert.ToInt32(id), UserState); 
            return Json(result);
        }
        /// <summary>
        /// 启用停用物流方式
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        [HttpPost]
        public JsonResult EnableLogisticMode()
        {
            // statues is passed as the raw form string; only the id is checked.
            var id = GetRequestFormValue("id");
            var statues = GetRequestFormValue("statues");
            if (string.IsNullOrEmpty(id))
            {
                return Json(new OperateResult() { HasError = true, Message = "参数丢失,请重新执行此操作" });
            }
            var result = LogisticModeBiz.EnableLogisticMode(Convert.ToInt32(id), statues, UserState);
            return Json(result);
        }
        /// <summary>
        /// 状态的改变
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public JsonResult ChangeActiveStatus()
        {
            // The posted JSON list of modes is applied in one call, recorded under the current
            // user's name.
            string param = GetRequestFormValue("logisticModeList");
            if (string.IsNullOrEmpty(param))
            {
                return Json(new OperateResult() { HasError = true, Message = "参数丢失,请重新执行此操作" });
            }

            var logisticModeList = JsonConvert.DeserializeObject<List<ErpLogisticMode>>(param);
            var result = LogisticModeBiz.ChangeActiveStatus(logisticModeList, UserState.User.UserName);
            return Json(result);
        }

        /// <summary>
        /// 判断路径是否位于指定目录之内
        /// </summary>
        private static bool IsUnderFolder(string path, string rootFolder)
        {
            // The root is normalized to end with exactly one separator, so "C:\web" does not match
            // "C:\website\a". GetFullPath resolves ".." first, so "C:\web\..\x" becomes "C:\x" and
            // fails.
            var root = Path.GetFullPath(rootFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // The comparison ignores case.
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 封装物流参数数据传输
        /// </summary>
        private void LogisticParam(string logisticCode)
        {
            // Splits the current parameter list into four groups. Each group takes the generic
            // type plus the logistic-specific one, e.g. "Recipient" and "YANWENRecipient", ordered
            // by longest ParamName first.
            var logisticParamList = LogisticModeBiz.GetCurrentLogisticParamList();
            var packageParamList = logisticParamList.Where(s => s.ParamType == ("Package") || s.ParamType == (logisticCode + "Package")).OrderByDescending(s => s.ParamName.Length).ToList();
            var recipientParamList = logisticParamList.Where(s => s.ParamType == ("Recipient") || s.ParamType == (logisticCode + "Recipient")).OrderByDescending(s => s.ParamName.Length).ToList();
            var sendParamList = logisticParamList.Where(s => s.ParamType == ("Send") || s.ParamType == (logisticCode + "Send")).OrderByDescending(s => s.ParamName.Length).ToList();
            var productInfoList = logisticParamList.Where(s => s.ParamType == ("Product") || s.ParamType == (logisticCode + "Product")).OrderByDescending(s => s.ParamName.Length).ToList();
            // The ViewBag names differ from the groups: SendTo holds recipient parameters,
            // SendFrom sender parameters and Customer package parameters.
            ViewBag.accountList = logisticParamList;
            ViewBag.SendTo = recipientParamList;
            ViewBag.SendFrom = sendParamList;
            ViewBag.ProductInfo = productInfoList;
            ViewBag.Customer = packageParamList;
        }

        #region 物流市场
        /// <summary>
        /// 物流市场
        /// </summary>
        /// <param name="temType"></param>
        /// <param name="logisticCode"></param>
        /// <returns></returns>
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public ActionResult LogisticModeMarket(int temType = 0, string logisticCode = "")
        {
            // The mode list is always loaded for the "SuMool" code, while the tab data follows the
            // requested logisticCode and template type.
            ViewBag.TemType = temType;
            ViewBag.LogisticInfo = LogisticModeBiz.GetLogisticModeMarketTab(logisticCode, temType);
            ViewBag.LogisticModeListInfo = LogisticModeBiz.GetErpLogisticModeByLogisticCode("SuMool", temType);
            return View();
        }

        /// <summary>
        /// AJAX查询物流模板列表
        /// </summary>
        /// <param name="logisticCode"></param>
        /// <param name="temType"></param>
        /// <returns></returns>
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public ActionResult LogisticModeMarketDetailInfo(string logisticCode = "SuMool", int temType = 0)
        {
            // Returns the template list for one logistic code and type as a partial for Ajax tab
            // switching.
            return PartialView("_LogisticModeMarketList", LogisticModeBiz.GetErpLogisticModeByLogisticCode(logisticCode,temType));
        }

        /// <summary>
        /// 物流获取物流方式和物流信息
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        public JsonResult GetLogisticAndLogisticModeEntity(string logisticModeId)
        {
            int modeId;
            // A value that does not parse leaves modeId at 0.
            int.TryParse(logisticModeId, out modeId);
            // Queries page 1 with size 5 filtered by mode id and takes the first match.
            var model =LogisticModeBiz.QueryErpLogisticMode(new List<SQLQuery>() { new SQLQuery("ErpLogisticMode.LogisticModeId={0}", modeId + "") }, 1, 5, "").FirstOrDefault();
            if(model==null)
            {
                // When nothing matches, an empty view entity is returned instead of null.
                return Json(new LogisticModeViewEntity());
            }
            return Json(model);
        }
        #endregion
      
    }
}
