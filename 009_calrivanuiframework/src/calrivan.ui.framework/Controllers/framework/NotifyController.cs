/*
 * Serves the admin pages for mail notifications: listing notification types, browsing the
 * sent-mail log with optional filters, re-sending chosen mails, and editing a notification type's
 * template. The listing actions return a partial view for Ajax requests and a full view otherwise,
 * so the same URL serves both the first load and in-page search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using calrivan.entity.framework;
using calrivan.model.framework;
using calrivan.tools;
using calrivan.control;
using Newtonsoft.Json;

namespace calrivan.ui.framework.Controllers.framework
{
	/// <summary>
	/// 邮件规则管理控制器
	/// </summary>
	public class NotifyController : BaseController
	{

		#region 邮件通知管理

		public ActionResult Index()
		{
			var query = NotifyBiz.GetNotifyTypeList();
            if (Request.IsAjaxRequest())
                return PartialView("_indexSearchPost", query);
			return View(query);
		}
		#endregion


		#region 邮件发送记录

		/// <summary>
		/// Filters are only built on POST; a GET shows the unfiltered log, paged by pageIndex and
		/// pageSize.
		/// </summary>
		public ActionResult MailManage(int pageIndex = 1, int pageSize = 10)
		{
			System.Linq.Expressions.Expression<Func<HgNotifyMail, bool>> where = null;
			if (Request.HttpMethod == "POST")
			{
				where = CreateSearchEntry();
			}

			var query = NotifyBiz.GetOperateLogViewByPaging(where, pageIndex, pageSize);

			if (Request.IsAjaxRequest())
				return PartialView("_mailManageSearchPost", query);
			return View(query);
		}

		/// <summary>
		/// Starts from an always-true predicate and ANDs in one clause per non-empty form field. A
		/// search key that parses as a bool also matches on IsSuccess: "true" finds mails whose
		/// NotifyType contains "true" or that were sent successfully, while "abc" leaves
		/// searchSuccess false so only the NotifyType clause can match.
		/// </summary>
		private System.Linq.Expressions.Expression<Func<HgNotifyMail, bool>> CreateSearchEntry()
		{
			var where = PredicateExtensions.True<HgNotifyMail>();

			string txtSearchKey = GetRequestFormValue("txtSearchKey");
			if (!string.IsNullOrEmpty(txtSearchKey))
			{
				bool isSuccess;
				bool searchSuccess = bool.TryParse(txtSearchKey, out isSuccess);//输入true/false时按是否发送成功查询
				where = where.And(o => o.NotifyType.Contains(txtSearchKey) || (searchSuccess && o.IsSuccess == isSuccess));
			}

			string txtMallAddress = GetRequestFormValue("txtMallAddress");
			if (!string.IsNullOrEmpty(txtMallAddress))
				where = where.And(o => o.MallAddress.Contains(txtMallAddress));

			string txtContent = GetRequestFormValue("txtContent");
			if (!string.IsNullOrEmpty(txtContent))
				where = where.And(o => o.Title.Contains(txtContent) || o.Content.Contains(txtContent));

			return where;
		}

		public JsonResult ReSendMailData()
		{
			string notifyList = GetRequestFormValue("notifyList");
			if (string.IsNullOrEmpty(notifyList))
			{
				return Json(new OperateResult { HasError = true, Message = "参数丢失,请重新执行此操作" });
			}
			var result = new OperateResult();

			List<HgNotifyMail> notifyArray = JsonConvert.DeserializeObject<List<HgNotifyMail>>(notifyList);
			using (EntityFrameworkContainer context = new EntityFrameworkContainer())
			{
				HgNotifyMail hgNotifyMail;
				// Each mail is reloaded by NotifyId, so only the id from the posted JSON is used.
				// Its send time and outcome are saved per item, and the one-second pause makes N
				// mails take at least N seconds. The returned result is that of the last mail.
				foreach (var notify in notifyArray)
				{
					hgNotifyMail = context.HgNotifyMail.Find(notify.NotifyId);
					result = NotifyBiz.SendNotify(hgNotifyMail, null);
					hgNotifyMail.SendTime = DateTime.Now;
					hgNotifyMail.IsSend = true;
					if (result.HasError)
					{
						hgNotifyMail.IsSuccess = false;
					}
					else
					{
						hgNotifyMail.IsSuccess = true;
					}
					context.SaveChanges();
					System.Threading.Thread.Sleep(1000);
				}
			}
			return Json(result);
		}
		#endregion


		#region 通知类型配置
		[HttpGet]
		public ActionResult Edit(string id)
		{
			if (string.IsNullOrEmpty(id)) return HttpNotFound();

			using (var db = new EntityFrameworkContainer())
			{
                // TypeCode is matched without regard to case.
                var hgNotifyType = db.HgNotifyType.SingleOrDefault(n => n.TypeCode.ToLower() == id.ToLower());
				if (hgNotifyType == null) return HttpNotFound();

				ViewBag.TemplatePara = HgNotifyType.GetNotifyTemplatePara(hgNotifyType.TypeCode);
				return View(hgNotifyType);
			}
		}

		[HttpPost]
		[ValidateAntiForgeryToken]
		[ValidateInput(false)]
		public JsonResult Edit(HgNotifyType notifyType)
		{
			// The template arrives URL-encoded in a hidden field and replaces whatever model
			// binding put in MailContentTemplate.
			var content = HttpUtility.UrlDecode(GetRequestFormValue("hidMailContentTemplate"));
			notifyType.MailContentTemplate = content;

			var result = NotifyBiz.SaveNotifyTypeObject(notifyType, UserState);

			return Json(result);
		}
		#endregion


	}
}
