/*
 * Builds dropdown option lists for linked area selectors from the HgArea table, either for the top
 * level or for the areas under a parent. Each caller chooses whether an option's value is the area
 * ID or its name; the text is always the name. FillToSelectItemList also marks the option matching
 * a given value as selected, while SearchThisSelectChildByValue only lists children. Each call
 * opens and disposes its own EntityFrameworkContainer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using calrivan.entity.framework;
using calrivan.tools;

namespace calrivan.model.framework
{
    public class LinkageSelectBiz
    {
        /// <summary>
        /// At level 1, parentLevelValue is ignored and every Level=1 area is listed. At any other
        /// level, areas are listed by parent, and which query runs depends on which of value and
        /// parentLevelValue are given.
        /// </summary>
        public static List<SelectListItem> FillToSelectItemList(string value, int level, bool valueIsId,string parentLevelValue = null)
        {
            List<SelectListItem> items = new List<SelectListItem>();
            using (EntityFrameworkContainer db = new EntityFrameworkContainer())
            {
                if (level == 1)
                {
                    //不存在上级地区，直接加载所有的第一集地区即可
                    IQueryable<HgArea> hga = db.Database.SqlQuery<HgArea>("SELECT * FROM HgArea WHERE Level=1").AsQueryable();
                    foreach (HgArea h in hga)
                    {
                        HgArea ha = h;
                        SelectListItem item = new SelectListItem();
                        //根据当前的所属部门的id和name来确定Item的option的value和text内容
                        if (valueIsId)
                            item = new SelectListItem { Value = ha.ID, Text = ha.Name };
                        else
                            item = new SelectListItem { Value = ha.Name, Text = ha.Name };

                        // Selection only applies when a value is given. The match is against the
                        // ID in ID mode and against the name otherwise.
                        if (!String.IsNullOrEmpty(value))//如果给出了指定的选中性
                        {
                            if (valueIsId)
                            {
                                if (value == item.Value)//根据value是否与id相同，判断当前Options是否选中
                                {
                                    item.Selected = true;
                                }
                            }
                            else
                            {
                                if (value == item.Text)//根据value是否与id相同，判断当前Options是否选中
                                {
                                    item.Selected = true;
                                }
                            }
                        }
                        items.Add(item);
                    }
                }
                else
                {
                    // This placeholder is kept when none of the four cases below matches, for
                    // example when parentLevelValue is empty. The string check before running it
                    // decides whether any query is issued.
                    SQLQuery sqlQuery = new SQLQuery("", new[] { "" });

                    #region 需要查出上级部门中包含的子部门列表
                    //指定value是编码，查询parentId ，根据父标识，查询隶属于该父标识的部门集合
                    if (!valueIsId)
                    {
                        if (!String.IsNullOrEmpty(value) && !string.IsNullOrEmpty(parentLevelValue))
                        {
                            // Name mode with both values: returns the siblings of the area named
                            // value under the parent named parentLevelValue, so the current
                            // selection is among the options.
                            sqlQuery = new SQLQuery("SELECT * FROM HgArea WHERE ParentID=(SELECT ParentID FROM HgArea WHERE Name='{0}' AND ParentName='{1}')", new []{value, parentLevelValue});
                        }
                        else if (String.IsNullOrEmpty(value) && !String.IsNullOrEmpty(parentLevelValue))
                        {
                            // Name mode with no current value: the subquery yields the IDs of
                            // areas named parentLevelValue, and the outer query returns their
                            // children.
                            sqlQuery = new SQLQuery("SELECT * FROM HgArea WHERE ParentID in (SELECT ParentID FROM HgArea WHERE ParentName='{0}')", new []{parentLevelValue});
                        }
                    }
                    else//指定value是id，根据id查询parentID，根据父ID，查询该出部门的集合内容
                    {
                        if (!String.IsNullOrEmpty(value) && !String.IsNullOrEmpty(parentLevelValue))
                        {
                            // ID mode with both values: parentLevelValue only gates this branch;
                            // the list is the siblings of the area whose ID is value.
                            sqlQuery = new SQLQuery("SELECT * FROM HgArea WHERE ParentID=(SELECT ParentID FROM HgArea WHERE ID='{0}')", new[] {value});
                        }
                        else if (String.IsNullOrEmpty(value) && !String.IsNullOrEmpty(parentLevelValue))
                        {
                            // ID mode with no current value: parentLevelValue is itself used as
                            // the parent ID.
                            sqlQuery = new SQLQuery("SELECT * FROM HgArea WHERE ParentID='{0}'", new[] { parentLevelValue});
                        }
                    }
                    #endregion

                    if (!String.IsNullOrEmpty(sqlQuery.ToString()))
                    {
                        IQueryable<HgArea> hgaChilds = db.Database.SqlQuery<HgArea>(sqlQuery.ToString()).AsQueryable();
                        foreach (var h in hgaChilds)
                        {
                            HgArea ha = h;
                            SelectListItem item = new SelectListItem();
                            //根据当前的所属部门的id和name来确定Item的option的value和text内容
                            if (valueIsId)
                                item = new SelectListItem { Value = ha.ID, Text = ha.Name };
                            else
                                item = new SelectListItem { Value = ha.Name, Text = ha.Name };

                            // Unlike level 1, there is no empty-value guard here, so the
                            // comparison runs for each child.
                            if (valueIsId)
                            {
                                if (value == item.Value)//根据value是否与id相同，判断当前Options是否选中
                                {
                                    item.Selected = true;
                                }
                            }
                            else
                            {
                                if (value == item.Text)//根据value是否与id相同，判断当前Options是否选中
                                {
                                    item.Selected = true;
                                }
                            }

                            items.Add(item);
                        }
                    }
                }
            }
            return items;
        }


        /// <summary>
        /// In ID mode, Value is a parent ID and toFillLevelNum is not used. In name mode, Value is
        /// a parent name and only children at level toFillLevelNum are returned. Value goes in as
        /// the query parameter {0}, and a null is sent as an empty string.
        /// </summary>
        public static List<SelectListItem> SearchThisSelectChildByValue(string Value, bool ValueIsId, int toFillLevelNum)
        {
            List<SelectListItem> items = new List<SelectListItem>();
            using (EntityFrameworkContainer db = new EntityFrameworkContainer())
            {
                string sql = string.Empty;
                if (ValueIsId)
                    sql = "SELECT * FROM HgArea WHERE ParentID={0}";
                else
                    sql = "SELECT * FROM HgArea WHERE ParentName={0} AND Level=" + toFillLevelNum;

                IQueryable<HgArea> hga = db.Database.SqlQuery<HgArea>(sql, Value ?? string.Empty).AsQueryable();
                foreach (HgArea ha in hga)
                {
                    SelectListItem item = new SelectListItem();
                    // No option is marked selected here.
                    if (ValueIsId)
                        item = new SelectListItem { Value = ha.ID, Text = ha.Name };
                    else
                        item = new SelectListItem { Value = ha.Name, Text = ha.Name };
                    items.Add(item);
                }
            }
            return items;
        }
    }
}
