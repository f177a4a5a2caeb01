/*
 * Serves the page that syncs registered-mail tracking. The page first calls InitSync to get up to
 * ten orders that still need a lookup. It then calls SyncOrderTrack for each order with its
 * tracking number and passes the result to UpdateTrack, which writes the track data to the
 * database. Every JSON action turns exceptions into an OperateResult, so the caller always gets a
 * result object rather than an error page.
 */
namespace calrivan.ui.erp.Controllers.erp
{
    using calrivan.control;
    using calrivan.entity.erp;
    using calrivan.entity.framework;
    using calrivan.model.erp;
    using calrivan.model.framework;
    using calrivan.tools;
    using System;
    using System.Collections.Generic;
    using System.Security.Cryptography;
    using System.Web;
    using System.Web.Mvc;

    public class PackageTrackController : BaseController
    {
        #region 页面视图

        /// <summary>
        /// 同步挂号物流信息
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult SyncTrack()
        {
            return this.View();
        }

        #endregion 页面视图

        /// <summary>
        /// 初始化
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [UserRight(CheckRight = true, ReplaceAction = "SyncTrack")]
        public JsonResult InitSync()
        {
            OperateResult result = new OperateResult();
            try
            {
                string orderId = GetRequestFormValue("orderId");
                int outInt = 0;
                // A missing, non-numeric or unparsable orderId leaves outInt at 0, which means no
                // OrderId condition is added.
                if (!string.IsNullOrEmpty(orderId) && ValidateHelper.IsNumber(orderId))
                    outInt = int.TryParse(orderId, out outInt) ? outInt : 0;
                List<SQLQuery> query = new List<SQLQuery>();
                if (outInt > 0)
                {
                    // For example, orderId "120" limits the list to orders with OrderId above 120,
                    // so the caller can ask for the batch after a known id.
                    query.Add(new SQLQuery("(ErpOrder.OrderId > {0})", new string[] { outInt.ToString() }));
                }
                // Only page 1, with 10 rows, is returned. AllCount reports the total number of
                // matching orders so the page can show overall progress.
                PagedList<OrderLogisticEntity> needSearchList = PackageTrackBiz.GetNeedSearchPackageList(query, 1, 10);
                result.PutValue("AllCount", needSearchList.TotalItemCount);
                result.ResultObject = needSearchList;
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return this.Json(result);
        }

        #region 同步单个订单，完成后马上更新到DB

        /// <summary>
        /// 同步单个订单
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [UserRight(CheckRight = true, ReplaceAction = "SyncTrack")]
        public JsonResult SyncOrderTrack()
        {
            OperateResult result = new OperateResult();
            try
            {
                string orderId = GetRequestFormValue("orderId");
                string trackingNo = GetRequestFormValue("trackingNo");
                if (string.IsNullOrEmpty(orderId) || string.IsNullOrEmpty(trackingNo))
                {
                    result.HasError = true;
                    result.Message = "参数【orderId】或【trackingNo】丢失，请重新进行此操作";
                    return this.Json(result);
                }
                // Both checks return early with HasError set, so the tracking lookup only runs
                // with an orderId that is non-empty, numeric and paired with a trackingNo.
                if (!ValidateHelper.IsNumber(orderId))
                {
                    result.HasError = true;
                    result.Message = "参数【orderId】值的样式不正确，请重新进行此操作";
                    return this.Json(result);
                }
                int inputID = orderId.ToInt(0);
                result = PackageTrackBiz.GetOrderLogisticEntity(inputID, trackingNo);
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return this.Json(result);//返回到前台会自动再次调用urpdate方法
        }

        /// <summary>
        /// 更新至数据库中去
        /// </summary>
        /// <param name="orderLogistic"></param>
        /// <returns></returns>
        [HttpPost]
        [UserRight(CheckRight = true, ReplaceAction = "SyncTrack")]
        public JsonResult UpdateTrack(OrderLogisticEntity orderLogistic)
        {
            OperateResult result = new OperateResult();
            try
            {
                string TrackData = GetRequestFormValue("TrackData");
                // The bound entity needs a positive OrderId and DeliveryId, and the raw tracking
                // JSON arrives in a separate TrackData form field.
                if (orderLogistic == null || orderLogistic.OrderId < 1 || orderLogistic.DeliveryId < 1 || string.IsNullOrEmpty(TrackData))
                {
                    result.HasError = true;
                    result.Message = "参数丢失，无法进行此操作";
                    return this.Json(result);
                }   
                result = _17TrackBiz.ConvertJsonDataToDB(orderLogistic, TrackData);
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return this.Json(result);
        }
        #endregion
    }
}
