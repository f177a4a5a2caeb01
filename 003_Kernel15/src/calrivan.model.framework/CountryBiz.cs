/*
 * Builds data about countries and areas from the entity container: a dropdown list of countries, a
 * country found by any of its codes, and an area code found by name. Each method opens and
 * disposes its own container and returns plain results, so calls share no state and need no order.
 */
using calrivan.entity.framework;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace calrivan.model.framework
{
    public class CountryBiz
    {
        /// <summary>
        /// Returns one item per HgCountry row in Name order, with DoubleCharacterCode as Value;
        /// when isNeedENName is true the Text is Name, three full-width spaces and EnglishName.
        /// </summary>
        public static List<SelectListItem> FillToSelectItemList(string selectedValue = null, bool isNeedENName = false)
        {
            List<SelectListItem> SelectedList = new List<SelectListItem>();
            using (EntityFrameworkContainer db = new EntityFrameworkContainer())
            {
                string sql = @"SELECT * FROM HgCountry ORDER BY Name";
                List<HgCountry> works = db.Database.SqlQuery<HgCountry>(sql).ToList();
                foreach (HgCountry work in works)
                {
                    SelectListItem item = new SelectListItem();
                    if (isNeedENName)
                        item = new SelectListItem() { Value = work.DoubleCharacterCode, Text = work.Name + "　　　" + work.EnglishName };
                    else
                        item = new SelectListItem() { Value = work.DoubleCharacterCode, Text = work.Name };
                    // The string comparison is case-sensitive, so "cn" does not select "CN"; every
                    // item whose code equals selectedValue is marked selected.
                    if (selectedValue == item.Value)
                        item.Selected = true;
                    SelectedList.Add(item);
                }
                return SelectedList;
            }
        }
        //根据国家代码
        public static HgCountry GetCountryByCode(string code)
        {
            using (EntityFrameworkContainer EFW = new EntityFrameworkContainer())
            {
                // Matches the code against any of three columns and returns null when none match;
                // with several matches, the unordered query leaves which row is returned
                // undefined.
                return EFW.HgCountry.Where(c => c.DoubleCharacterCode == code || c.ThreeCharacterCode == code || c.Abbreviation == code).FirstOrDefault();
            }
        }
        //根据名称获取地区编码
        public static string GetAddressCode(string addrename, string parentName = "")
        {
            string code = string.Empty;
            using (EntityFrameworkContainer EFH = new EntityFrameworkContainer())
            {
                // A non-empty parentName narrows the search to areas under that parent, which
                // tells apart same-named areas; otherwise the first area with the name is taken.
                if (!string.IsNullOrEmpty(parentName))
                {
                    HgArea hgarea = EFH.HgArea.Where(w => w.Name == addrename && w.ParentName == parentName).FirstOrDefault();
                    if (hgarea != null)
                    {
                        code = hgarea.Code;
                    }
                    else
                        code = "";
                }
                else
                {
                    HgArea hgarea = EFH.HgArea.Where(w => w.Name == addrename).FirstOrDefault();
                    if (hgarea != null)
                    {
                        code = hgarea.Code;
                    }
                    else
                        code = "";
                }
            }
            // Returns an empty string, never null, when no area matches.
            return code;
        }
    }
}
