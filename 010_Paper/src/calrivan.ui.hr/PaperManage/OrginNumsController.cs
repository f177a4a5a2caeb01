/*
 * Serves three chart pages: each action gets data from a static OrginBiz method, turns it into a
 * JSON string with Json.NET, stores it in ViewBag and renders the view named after the action.
 * Index and Role use the JsonChart key, while Dep uses depinfo.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using calrivan.model.framework;
using calrivan.model.manage;
using calrivan.entity.framework;
using calrivan.tools;
using System.Data.Entity;
using calrivan.model.hr;
using Newtonsoft.Json;

namespace calrivan.ui.hr.PaperManage
{
    public class OrginNumsController : BaseController
    {
          private List<SQLQuery> GetSQLQueryList()
          {
              // A new empty list is built on each call, and nothing is added before it is
              // returned.
              List<SQLQuery> listQuery = new List<SQLQuery>();

              return listQuery;
          }

          /// <summary>
          /// 增织架构人数统计图表数据
          /// </summary>
          /// <returns></returns>
          [UserRightAttribute(CheckRight = false)]
          public ActionResult Index()
          {
              ViewBag.JsonChart = JsonConvert.SerializeObject(OrginBiz.GetOrgin());//通过控制器，向视图定义一个JsonChart变量并传递json值过去
              return View();
          }


          /// <summary>
          /// 增织架构人数统计图表数据
          /// </summary>
          /// <returns></returns>
          [UserRightAttribute(CheckRight = false)]
          public ActionResult Dep()
          {
              // The key differs from the other actions, so the Dep view must read ViewBag.depinfo;
              // reading JsonChart there yields null.
              ViewBag.depinfo = JsonConvert.SerializeObject(OrginBiz.DepInfo());//通过控制器，向视图定义一个depinfo变量并传递json值过去
              return View();
          }

          /// <summary>
          /// 增织架构人数统计图表数据
          /// </summary>
          /// <returns></returns>
          [UserRightAttribute(CheckRight = false)]
          public ActionResult Role()
          {
              ViewBag.JsonChart = JsonConvert.SerializeObject(OrginBiz.RoleInfo());//通过控制器，向视图定义一个JsonChart变量并传递json值过去
              return View();
          }
    }
}
