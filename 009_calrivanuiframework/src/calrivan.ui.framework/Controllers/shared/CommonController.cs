/*
 * Provides shared actions for editing a group of system settings and for recording operation log
 * entries, and each action reports back through an OperateResult serialized as JSON. SysSetting
 * serves both the settings view and its save on one URL, branching on the HTTP method.
 * InsertOperateLog checks the posted fields and then writes a log entry under the current user's
 * id and real name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System;
using calrivan.entity.framework;
using calrivan.tools;
using Newtonsoft.Json;
using calrivan.model.framework;

namespace calrivan.ui.framework.Controllers.shared
{
    /// <summary>
    /// 通用功能动作
    /// </summary>
    public class CommonController : BaseController
    {

        /// <summary>
        /// 系统编辑
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult SysSetting(string id)
        {
            // A missing group id yields a 404, both when showing the settings and when saving
            // them.
            if (string.IsNullOrEmpty(id)) return this.HttpNotFound();

            // Any method other than GET is treated as a save of the posted settings.
            if (this.Request.HttpMethod == "GET")
            {
                List<HgSysSetting> list = SysSettingBiz.GetSysSettingByGroup(id, true);
                return View(list);
            }
            else
            {
                // settingList carries the whole settings list as a JSON array, while radioValue is
                // optional.
                string listjson = GetRequestFormValue("settingList");
                string radSupported = GetRequestFormValue("radioValue");
                if (string.IsNullOrWhiteSpace(listjson))
                {
                    return Json(new OperateResult { HasError = true, Message = "参数丢失,请重新执行此操作" });
                }
                // Malformed JSON throws from JsonConvert here, and unlike InsertOperateLog, this
                // action has no catch that turns exceptions into an OperateResult.
                List<HgSysSetting> sslist = JsonConvert.DeserializeObject<List<HgSysSetting>>(listjson);

                //处理申报价格是否参考申报单位
                //DeclaredPrice|是 --是否参考
                if (!string.IsNullOrEmpty(radSupported))
                {
                    //如果不为空，说明为用户强制指定
                    HgSysSetting s = sslist.Where(w => w.SettingKey == "DeclaredPrice").FirstOrDefault();
                    // When radioValue is given but the list has no DeclaredPrice entry, the list
                    // is saved unchanged.
                    if (s != null)
                    {
                        // The radio value is appended after a '|' separator, so a SettingValue of
                        // "A" with radioValue "1" becomes "A|1".
                        if (radSupported == "0")
                            s.SettingValue = s.SettingValue + "|" + radSupported;
                        else s.SettingValue = s.SettingValue + "|" + radSupported;
                        // The same entry object is removed and then added again, which moves it to
                        // the end of the list before saving.
                        sslist.Remove(sslist.Where(w => w.SettingKey == "DeclaredPrice").FirstOrDefault());
                        sslist.Add(s);
                    }
                }



                OperateResult msg = SysSettingBiz.SaveSysSetting(sslist);
                return Json(msg);
            }

        }

        /// <summary>
        /// 记录操作日志
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        [HttpPost]
        public JsonResult InsertOperateLog()
        {
            OperateResult result = new OperateResult() { };

            try
            {
                string permissionCode = GetRequestFormValue("permissionCode");
                string contentTable = GetRequestFormValue("contentTable");
                string primaryKeyValue = GetRequestFormValue("primaryKeyValue");
                string title = GetRequestFormValue("title");
                string content = GetRequestFormValue("content");


                // Only contentTable, primaryKeyValue and content are required, and they are
                // checked in that order so only the first missing one is reported. title and
                // permissionCode may be empty.
                if (string.IsNullOrWhiteSpace(contentTable))
                {
                    result.HasError = true;
                    result.Message = "[contentTable]参数不允许为空";
                    return Json(result);
                }

                if (string.IsNullOrWhiteSpace(primaryKeyValue))
                {
                    result.HasError = true;
                    result.Message = "[primaryKeyValue]参数不允许为空";
                    return Json(result);
                }

                if (string.IsNullOrWhiteSpace(content))
                {
                    result.HasError = true;
                    result.Message = "[content]参数不允许为空";
                    return Json(result);
                }


                // The entry is attributed to the user id and real name taken from UserState.
                OperateLogBiz.SubmitCreateOperateLog(UserState.User.UserId, UserState.User.RealName, title, permissionCode, primaryKeyValue, contentTable, content);
            }
            catch (Exception e)
            {
                // Any exception, including one from reading UserState or the form values, becomes
                // an error OperateResult, so it is reported as JSON just like the validation
                // errors.
                result = e.ToOperateResult();
            }
            return Json(result);
        }

    }
}
