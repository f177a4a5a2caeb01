/*
 * Maps the Web API route and then, during startup, tries to apply for a license from a remote
 * service. It first tests the connection, then fills a LicLicense with fixed edition text, a fresh
 * GUID user name, the current time and whichever hardware details can be read. That license is
 * serialized to JSON, encrypted and submitted. Any exception is caught, so startup continues
 * whether or not licensing succeeds.
 */
using calrivan.biz.fwk;
using calrivan.entity.license;
using calrivan.tools;
using Newtonsoft.Json;
using System;
using System.Web;
using System.Web.Http;


namespace calrivan.ui.framework
{
    /// <summary>
    /// 开启WebApi的支持
    /// </summary>
    public static class WebApiConfig
    {
        /// <summary>
        /// 注册WebApi路由，并申请License
        /// </summary>
        /// <param name="config"></param>
        public static void Register(HttpConfiguration config)
        {
            // A request such as api/Values/5 goes to ValuesController with id 5, and the id may be
            // left off.
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
    
        

             #region License
                 
            string cs2 = "演示厂商";
            string cs3 = "演示厂商集团";
            string cs4 = "SmartLearning";
            string cs5 = "1.0.16.05.07";

            try
            {
                OperateResult opResult = new OperateResult();

                opResult = RequestHelper.TestConnection("sampleuser");

                // Licensing stops here unless the connection test reports no error and its result
                // object prints exactly as the lowercase string true.
                if (opResult.HasError || opResult.ResultObject.ToString() != "true") return;

                LicLicense license = new LicLicense();
                // A new GUID is made on each application start, so each application uses a
                // different user name.
                license.UserName = Guid.NewGuid().ToString();
                license.BeginTime = DateTime.Now;
                license.CreateTime = DateTime.Now;

                license.CopyRight = cs3;
                license.VersionCode = cs5;
                license.EditionCode = cs4;
                license.EditionId = 25;
                // Each hardware lookup has its own try, so a failing query leaves only that field
                // unset while the rest are still sent.
                try
                {
                    license.Ip = calrivan.biz.fwk.HardwareInfo.GetClientInternetIP();
                }
                catch (Exception)
                {
                }
                try
                {
                    license.CpuId = JsonConvert.SerializeObject(calrivan.biz.fwk.HardwareInfo.GetCPUSerialNumber());
                }
                catch (Exception)
                {
                }
                try
                {
                    license.HardDeskId = JsonConvert.SerializeObject(calrivan.biz.fwk.HardwareInfo.GetDiskSerialNumber());
                }
                catch (Exception)
                {
                }

                try
                {
                    license.NetCardId = JsonConvert.SerializeObject(calrivan.biz.fwk.HardwareInfo.GetDiskSerialNumber());
                }
                catch (Exception)
                {
                }
     
                //对结果进行加密后提交
                string jsonStr = Encryption.Encrypt(JsonConvert.SerializeObject(license));

                opResult = new OperateResult();

                opResult = RequestHelper.ApplyLicense(license.UserName, jsonStr);
                 
            }
            catch (Exception exp)
            {
            }
            #endregion 
           
 
        }
    }
}
