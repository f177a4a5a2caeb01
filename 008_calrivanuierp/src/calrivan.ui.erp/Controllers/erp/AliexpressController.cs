/*
 * Receives posted order-status notifications, checks an HMAC-SHA1 signature over the message
 * against a configured app secret, and stores each valid change as an order-change row. Notify
 * reads form fields through GetRequestFormValue and rebuilds the signature with Sign. On a
 * mismatch it logs and throws. Otherwise it parses the JSON and saves a row. The empty-orderId
 * path and the saved path return the same result, so the sender sees both as received.
 */
using calrivan.entity.erp;
using calrivan.tools;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity.Validation;
using System.Security.Cryptography;
using System.Text;
using System.Web.Mvc;

namespace calrivan.ui.erp.Controllers.erp
{
    public class AliexpressController : Controller
    {
        /// <summary>
        /// 订单推送（日志采集）
        /// </summary>
        /// <returns></returns>
        public JsonResult Notify()
        {
            string message = GetRequestFormValue("message");
            string orginaSignature = GetRequestFormValue("_aop_signature");

            //环境应用签名验证
            Dictionary<string,string> param=new Dictionary<string,string>();
            param.Add("message",message);
            // Sign joins each key to its value, so with this single pair the hashed text is
            // "message" followed by the message body.
            string signature = Sign(param, ConfigurationManager.AppSettings["Aliexpress:AppSignature"]);

            // The comparison is exact and case-sensitive, and Sign returns uppercase hex, so a
            // lowercase incoming signature fails.
            if (signature != orginaSignature)
            {
                var sb=new StringBuilder();
                sb.AppendLine("签名验证失败");
                sb.AppendLine("Message：" + message);
                sb.AppendLine("Signatrue：" + orginaSignature);
                AppLogHelper.CreateTraceLog(sb.ToString());

                // The exception is thrown after logging, so the sender gets an error response
                // instead of the acknowledgment.
                throw new Exception("签名验证失败");
            }

            try
            {
                // Malformed JSON falls into the general catch below, where it is logged and
                // rethrown.
                var messageJson = JObject.Parse(message);
                using (var db = new EntityErpContainer(WebSite.ManageDatabaseName))
                {
                    ErpOrderChange change=new ErpOrderChange();
                    //这里返回的是发送通知时的平台用户的ID,并非飞鸽用户的ID,所以需要保存起来
                    change.UserId = messageJson.GetStringValue("userInfo", "");
                    var data = messageJson.GetValue("data") as JObject;
                    string relationId = data.GetStringValue("orderId", "");
                    // A notification without an order id is acknowledged but nothing is stored.
                    if (string.IsNullOrEmpty(relationId))
                    {
                        return
                            Json(new ConvertJsonSuccessData<bool, string>(false,""));   //随便返回一个Result 告诉速卖通这条通知消息接收到了
                    }
                    change.RelationId = relationId;
                    // The change time is read with this exact date pattern.
                    change.ChangeTime = data.GetDatetimeValue("orderChangeTime","yyyy-MM-dd HH:mm:ss");
                    // New rows are saved with IsSync false.
                    change.IsSync = false;
                    change.NewStatus = data.GetStringValue("currentStatus", "");
                    change.OldStatus = data.GetStringValue("lastStatus", "");
                    change.RelationType = "Aliexpress";
                    db.ErpOrderChange.Add(change);
                    db.SaveChanges();
                }
            }
            catch (DbEntityValidationException ex)
            {
                AppLogHelper.CreateErrorLog(ex);
                throw ex;
            }
            catch (Exception ex)
            {
                AppLogHelper.CreateErrorLog(ex);
                throw ex;
            }


            return Json(new ConvertJsonSuccessData<bool, string>(false,""));  //随便返回一个Result 告诉速卖通这条通知消息接收到了
        }

        //计算签名
        private string Sign(Dictionary<string, string> paramDic, string appSignatrue)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(appSignatrue);
            List<string> list = new List<string>();
            //循环取出每个值，将键值对拼接在一起
            foreach (KeyValuePair<string, string> pair in paramDic)
            {
                list.Add(pair.Key + pair.Value);
            }
            // Sorting makes the joined string independent of dictionary order, for example pairs
            // "b2" and "a1" join to "a1b2".
            list.Sort();             //将获得的键值对排序
            string str = string.Empty;        //值拼接
            foreach (string s in list)
            {
                str = str + s;    //对参数拼接
            }
            HMACSHA1 hmacsha = new HMACSHA1(bytes);     //创建基于HMAC,即hash摘要算法的操作对象
            hmacsha.ComputeHash(Encoding.UTF8.GetBytes(str));       //计算摘要
            byte[] bt = hmacsha.Hash;       //返回加密值，存入数组
            // For example, bytes 0x0A, 0xFF become "0A-FF" and then "0AFF", and a 20-byte SHA1
            // hash becomes 40 characters.
            return BitConverter.ToString(bt).Replace("-", string.Empty).ToUpper();     //将加密过的值转成大写十六进制字符串

        }


        //获取post出来的值
        private string GetRequestFormValue(string key)
        {
            // A missing field becomes an empty string, and surrounding whitespace is trimmed
            // before it is signed or compared.
            string value=Request.Form[key];
            if (value == null)
                value = "";
            else
                value = value.Trim();
            return value;
        }
    }
}
