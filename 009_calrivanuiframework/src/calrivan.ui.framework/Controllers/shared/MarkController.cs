/*
 * Manages marks of one mark group through the "_markSetting" partial, and every list is obtained
 * from MarkSettingBiz.GetMark with its flag set to true. Edit reads a JSON array from the "Mark"
 * form field, updates items that have a nonzero MarkId and inserts those without one. It then
 * saves everything in one SaveChanges call before re-listing the group.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using calrivan.entity.framework;
using calrivan.model.framework;
using Newtonsoft.Json;
using calrivan.tools;

namespace calrivan.ui.framework.Controllers.shared
{
    public class MarkController : BaseController
    {
        public ActionResult MarkSetting(string id)
        {
            // With no id the "Lesson" group is shown.
            if (string.IsNullOrEmpty(id))
                id = "Lesson";
            var markList = MarkSettingBiz.GetMark(id, true);
            if (Request.IsAjaxRequest())
                return PartialView("_markSetting", markList);
            else
            {
                // ViewBag.MarkGroup is set only for the full view and not for AJAX partials.
                ViewBag.MarkGroup = id;
                return View(markList);
            }
        }

        public ActionResult Edit()
        {
            OperateResult result = new OperateResult();
            try
            {
                string markGroup = string.Empty;
                using (EntityFrameworkContainer db = new EntityFrameworkContainer())
                {
                    string jsondata = GetRequestFormValue("Mark");
                    var list = JsonConvert.DeserializeObject<List<HgMark>>(jsondata);
                    for (var i = 0; i < list.Count; i++)
                    {
                        var mark = list[i];
                        // The group kept for the reload is taken from the last item, so a mixed
                        // batch shows only that item's group.
                        markGroup = mark.MarkGroup;
                        if (mark.MarkId != 0)
                        {
                            // A posted mark with an id is attached as modified with MarkKey copied
                            // from MarkTitle, while Creator, CreateTime and IsSystem keep their
                            // stored values.
                            var entry = db.Entry(mark);
                            entry.State = System.Data.Entity.EntityState.Modified;
                            mark.MarkKey = mark.MarkTitle;
                            entry.Property(s => s.Creator).IsModified = false;
                            entry.Property(s => s.CreateTime).IsModified = false;
                            entry.Property(s => s.IsSystem).IsModified = false;
                        }
                        else
                        {
                            // New marks take the current user's real name and the current time,
                            // are never system marks, and their key copies the title.
                            mark.Creator = UserState.User.RealName;
                            mark.CreateTime = DateTime.Now;
                            mark.MarkKey = mark.MarkTitle;
                            mark.IsSystem = false;
                            db.HgMark.Add(mark);
                        }
                    }
                    db.SaveChanges();
                }

                // An empty array leaves markGroup as an empty string, and that is passed to
                // GetMark.
                var markList = MarkSettingBiz.GetMark(markGroup, true);
                return PartialView("_markSetting", markList);

            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
                
                return Json(result);
            }
        }

        [UserRight(CheckRight = true)]
        public ActionResult Delete(string markGroup, int markId)
        {
            OperateResult result = new OperateResult();
            // The mark is deleted by id alone, and markGroup serves only to choose which list is
            // redrawn.
            MarkSettingBiz.DeleteData(markId);
            var markList = MarkSettingBiz.GetMark(markGroup, true);
            return PartialView("_markSetting", markList);
        }
    }
}
