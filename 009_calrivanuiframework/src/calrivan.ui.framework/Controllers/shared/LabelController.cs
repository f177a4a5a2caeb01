/*
 * Edits labels stored as system-setting rows grouped by a setting-group string, for pages that
 * render the "_labelSetting" partial. Each action returns that group's rows sorted by OrderNo.
 * Edit reads a JSON array from the "Label" form field, inserts new group/key pairs and updates the
 * title and order of existing ones. Delete removes a single row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using calrivan.model.framework;
using calrivan.tools;
using calrivan.entity.framework;

namespace calrivan.ui.framework.Controllers.shared
{
    public class LabelController : BaseController
    {

        public ActionResult LabelSetting(string id)
        {
            using (EntityFrameworkContainer db = new EntityFrameworkContainer())
            {
                // With no id the "EbcForum" group is shown, and ViewBag.MarkGroup receives that
                // default as well.
                if (string.IsNullOrEmpty(id))
                    id = "EbcForum";
                ViewBag.MarkGroup = id;

                List<HgSysSetting> list = db.HgSysSetting.Where(w => w.SettingGroup == id).OrderBy(w => w.OrderNo).ToList();
                // AJAX calls get only the "_labelSetting" partial to refresh part of a page, while
                // normal requests get the full view built on the same list.
                if (Request.IsAjaxRequest())
                    return PartialView("_labelSetting", list);
                else
                    return View(list);
            }
        }

        public ActionResult Edit()
        {
            OperateResult result = new OperateResult();
            try
            {
                string group = string.Empty;
                using (EntityFrameworkContainer db = new EntityFrameworkContainer())
                {
                    string jsondata = GetRequestFormValue("Label");
                    var list = JsonConvert.DeserializeObject<List<HgSysSetting>>(jsondata);
                    // Every posted label is forced to a non-editable constant whose value equals
                    // its key with empty remarks, so these client fields are ignored.
                    for (var i = 0; i < list.Count; i++)
                    {
                        var label = list[i];
                        label.AllowEdit = false;
                        label.SettingValue = label.SettingKey;
                        label.Remarks = "";
                        label.SettingType = EnumSysSettingType.Const;
                        // A row matches when both SettingGroup and SettingKey are equal, so that
                        // pair identifies a label.
                        var w = db.HgSysSetting.Where(s => s.SettingGroup == label.SettingGroup && s.SettingKey == label.SettingKey).FirstOrDefault();
                        if (w == null)
                        {
                            db.HgSysSetting.Add(label);
                        }
                        else
                        {
                            // For an existing row only OrderNo and SettingTitle are copied onto
                            // the tracked entity, and the forced values above apply only to
                            // inserted rows.
                            var entry = db.Entry(w);
                            entry.State = System.Data.Entity.EntityState.Modified;
                            entry.Property(s => s.SettingTitle).IsModified = true;
                            entry.Property(s => s.OrderNo).IsModified = true;

                            w.OrderNo = label.OrderNo;
                            w.SettingTitle = label.SettingTitle;
                        }
                    }
                    db.SaveChanges();
                    // The refreshed list uses the first item's group, so a batch is assumed to
                    // share one group, and an empty array throws here.
                    var SettingGroup = list[0].SettingGroup;
                    var l = db.HgSysSetting.Where(w => w.SettingGroup == SettingGroup).OrderBy(w => w.OrderNo).ToList();
                    return PartialView("_labelSetting", l);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including bad JSON, is returned as a JSON OperateResult rather than
                // the partial view.
                result = ex.ToOperateResult();
                
                return Json(result);
            }
        }

        [UserRight(CheckRight = true)]
        public ActionResult Delete(string Group, string key)
        {
            using (EntityFrameworkContainer db = new EntityFrameworkContainer())
            {
                // Only rows with AllowEdit false can be deleted, which covers every label that
                // Edit inserts.
                HgSysSetting model = db.HgSysSetting.Where(w => w.SettingGroup == Group && w.SettingKey == key && w.AllowEdit == false).FirstOrDefault();
                if (model != null)
                {
                    db.HgSysSetting.Remove(model);
                    db.SaveChanges();
                }
                // The group is re-listed even when no row matched, so the partial always redraws.
                var list = db.HgSysSetting.Where(w => w.SettingGroup == Group).OrderBy(w => w.OrderNo).ToList();
                return PartialView("_labelSetting", list);
            }
        }
    }
}
