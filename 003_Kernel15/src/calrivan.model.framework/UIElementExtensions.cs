/*
 * Turns system settings and column settings into raw HTML form-control markup, choosing a text
 * input, a select list or a radio group from the setting's type. Each public HtmlInput call turns
 * its anonymous attribute object into a fresh dictionary, and the builders add id, name, type and
 * value to it. Caller attributes win over the builders' defaults, except value_type, which is
 * always overwritten for date-time and number types. Option lists are stored as pipe-separated
 * text/value pairs, and every emitted value is HTML-encoded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Globalization;
using System.Web;
using System.Web.Mvc;
using calrivan.entity.framework;
using System.Web.Mvc.Html;

namespace calrivan.model.framework
{
    public static class UIElementExtensions
    {
        /// <summary>
        /// The id "item_SettingValue" and name "item.SettingValue" are fixed, so one rendered
        /// setting binds to the item.SettingValue member on post-back. Unhandled setting types
        /// yield an empty string, not null.
        /// </summary>
        public static string HtmlInput(this HgSysSetting sysSetting, object htmlAttributes)
        {
            Dictionary<string, string> attrList = AnonymousObjectToHtmlAttributes(htmlAttributes);
            string result = null;
            switch (sysSetting.SettingType)
            {
                case entity.framework.EnumSysSettingType.字符:
                    result = CreateInputElement("item_SettingValue", "item.SettingValue", "text", sysSetting.SettingValue, attrList);
                    break;
                case EnumSysSettingType.日期时间:
                    // The indexer is used instead of MergeAttribute, so a caller-supplied
                    // value_type is replaced rather than kept.
                    attrList["value_type"] = "datetime";
                    result = CreateInputElement("item_SettingValue", "item.SettingValue", "text", sysSetting.SettingValue, attrList);
                    break;
                case EnumSysSettingType.数字:
                    attrList["value_type"] = "number";
                    result = CreateInputElement("item_SettingValue", "item.SettingValue", "text", sysSetting.SettingValue, attrList);
                    break;
                case EnumSysSettingType.布尔:
                    // Option matching ignores case, so a stored "True" selects the first option; a
                    // value other than true or false selects neither option.
                    result = CreateSelectElement("item_SettingValue", "item.SettingValue", new List<SelectListItem>() {
                        new SelectListItem(){Text="是",Value="true",Selected=(sysSetting.SettingValue.ToLower()=="true")},
                        new SelectListItem(){Text="否",Value="false",Selected=(sysSetting.SettingValue.ToLower()=="false")}
                    }, attrList);
                    break;
                case EnumSysSettingType.枚举:
                    result = CreateSelectElement("item_SettingValue", "item.SettingValue", OptionToList(sysSetting), attrList);
                    break;
                case EnumSysSettingType.单选:
                    result = CreateRadioText(sysSetting.SettingOption, sysSetting.SettingValue, attrList);
                    break;
                default:
                    result = "";
                    break;
            }
            return result;
        }

        /// <summary>
        /// The column name serves as both id and name, and the current value comes in separately
        /// rather than from the setting.
        /// </summary>
        public static string HtmlInput(this HgColumnSetting columnSetting, string value, object htmlAttributes)
        {
            Dictionary<string, string> attrList = AnonymousObjectToHtmlAttributes(htmlAttributes);
            string result = null;
            switch (columnSetting.DataType)
            {
                case EnumColumnDataType.字符:
                    result = CreateInputElement(columnSetting.ColumnName, columnSetting.ColumnName, "text", value, attrList);
                    break;
                case EnumColumnDataType.日期时间:
                    attrList["value_type"] = "datetime";
                    result = CreateInputElement(columnSetting.ColumnName, columnSetting.ColumnName, "text", value, attrList);
                    break;
                case EnumColumnDataType.数字:
                    attrList["value_type"] = "number";
                    result = CreateInputElement(columnSetting.ColumnName, columnSetting.ColumnName, "text", value, attrList);
                    break;
                case EnumColumnDataType.布尔:
                    result = CreateSelectElement(columnSetting.ColumnName, columnSetting.ColumnName, new List<SelectListItem>() {
                        new SelectListItem(){Text="是",Value="true",Selected=(value.ToLower()=="true")},
                        new SelectListItem(){Text="否",Value="false",Selected=(value.ToLower()=="false")}
                    }, attrList);
                    break;
                case EnumColumnDataType.枚举:
                    // Options come from the column-option cache, keyed by table and column name;
                    // the current value is passed so the returned items can carry the selection.
                    List<SelectListItem> selectItems =
                        FrameworkCacheStrategy.ColumnOptionCache.FillToSelectItemList(columnSetting.TableName,
                                                                                      columnSetting.ColumnName, value, null);
                    result = CreateSelectElement(columnSetting.ColumnName, columnSetting.ColumnName, selectItems, attrList);
                    break;
                default:
                    result = "";
                    break;
            }
            return result;
        }

        #region -- Private Section --

        /// <summary>
        /// SettingValue holds the text-box value and the chosen radio value, joined by '|', with
        /// the radio value last. For "15%|1", radio "1" is checked and the box shows "15" inside a
        /// % add-on group. For "20|0", radio "0" is checked and a plain box shows "20". With no
        /// '|', the one element serves as both parts.
        /// </summary>
        private static string CreateRadioText(string SettingOption, string SettingValue, Dictionary<string, string> attrList)
        {
            string radiotext = string.Empty;
            string[] option = SettingOption.Split('|');
            string[] value = SettingValue.Split('|');
            radiotext = CreateRadio(value.LastOrDefault(), option);

            string val = value.FirstOrDefault();
            // Only the "1" marker strips a trailing '%' part, so for "15%|1" the value becomes
            // "15".
            if (value.LastOrDefault() == "1")
            {
                val = val.Split('%').FirstOrDefault();
            }

            // These defaults are merged without replacement, so a caller's own type, id, name,
            // value or onkeyup wins.
            MergeAttribute(attrList, "type", "text");
            MergeAttribute(attrList, "id", "item_SettingValue");
            MergeAttribute(attrList, "name", "item.SettingValue");
            MergeAttribute(attrList, "value", val);

            MergeAttribute(attrList, "onkeyup", "clearNoNum(this)");

            // Any marker other than "0", including a missing one, gets the percent-suffixed group.
            if (value.LastOrDefault() == "0")
                radiotext = radiotext + "<input " + ToAttributeString(attrList) + "/>";
            else
            {
                radiotext = radiotext + "<div class='input-group' id='radioNameDiv'><input " + ToAttributeString(attrList) + "/><span class='input-group-addon'>%</span></div>";
            }
            return radiotext;
        }

        /// <summary>
        /// Options alternate text and value, so "Fixed|0|Rate|1" gives two radios; an odd trailing
        /// element is skipped by the Length - 1 bound. Every radio shares the name 'radioName', so
        /// the browser lets only one be checked, and the match against checkedValue is
        /// case-sensitive.
        /// </summary>
        private static string CreateRadio(string checkedValue, string[] arrOption)
        {
            StringBuilder resultHtml = new StringBuilder();
            resultHtml.Append("<div  class='radio'>");
            for (int i = 0; i < arrOption.Length - 1; i += 2)
            {
                string optionValue = HttpUtility.HtmlAttributeEncode(arrOption[i + 1]);
                // The argument is first made a script literal and then attribute-encoded, because
                // it sits inside a single-quoted onclick attribute.
                string scriptArgument = HttpUtility.HtmlAttributeEncode(ToScriptArgument(arrOption[i + 1]));
                string optionText = HttpUtility.HtmlEncode(arrOption[i]);
                if (checkedValue == arrOption[i + 1])
                {
                    resultHtml.Append("<label><input type='radio' name='radioName' onclick='radioNameFunction(" + scriptArgument + ")'  value='" + optionValue + "' checked/>" + optionText + "</label>&nbsp;&nbsp;&nbsp;&nbsp;");

                }
                else
                {
                    resultHtml.Append("<label><input type='radio' name='radioName' onclick='radioNameFunction(" + scriptArgument + ")'  value='" + optionValue + "'/>" + optionText + "</label>&nbsp;&nbsp;&nbsp;&nbsp;");
                    
                }
            }
            resultHtml.Append("</div>");
            return resultHtml.ToString();
        }

        /// <summary>
        /// Numeric text such as "2.5" is passed to the script unquoted. Anything else, such as abc,
        /// becomes the quoted string "abc". Invariant culture keeps "2.5" numeric whatever the
        /// server culture.
        /// </summary>
        private static string ToScriptArgument(string value)
        {
            double number;
            if (value != null && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return value;
            return HttpUtility.JavaScriptStringEncode(value, true);
        }

        /// <summary>
        /// The dictionary is changed in place, so callers must pass one built for this element
        /// only.
        /// </summary>
        private static string CreateInputElement(string id, string name, string type, string value, Dictionary<string, string> attrList)
        {
            MergeAttribute(attrList, "type", type);
            MergeAttribute(attrList, "id", id);
            MergeAttribute(attrList, "name", name);
            MergeAttribute(attrList, "value", value);
            
            return "<input " + ToAttributeString(attrList) + "/>";
        }

        /// <summary>
        /// No value attribute is set; the selection comes only from each item's Selected flag.
        /// </summary>
        private static string CreateSelectElement(string id, string name, List<SelectListItem> optionList, Dictionary<string, string> attrList)
        {
            MergeAttribute(attrList, "id", id);
            MergeAttribute(attrList, "name", name);
            return "<select " + ToAttributeString(attrList) + ">" + ToOptionString(optionList) + "</select>";
        }

        /// <summary>
        /// Property names are used exactly as written, so data_id stays data_id. Each value is
        /// stored as its ToString text.
        /// </summary>
        private static Dictionary<string, string> AnonymousObjectToHtmlAttributes(object htmlAttributes)
        {
            if (htmlAttributes == null)
                return new Dictionary<string, string>();
            else
            {
                var dictionary = new Dictionary<string, string>();
                if (htmlAttributes != null)
                {
                    foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(htmlAttributes))
                    {
                        MergeAttribute(dictionary, descriptor.Name, descriptor.GetValue(htmlAttributes).ToString());
                    }
                }
                return dictionary;
            }
        }

        private static List<SelectListItem> OptionToList(HgSysSetting sysSetting)
        {
            List<SelectListItem> sysSettingOptions = new List<SelectListItem>();
            string[] options = sysSetting.SettingOption.Split('|');
            for (int i = 0; i < options.Length - 1; i += 2)
            {
                sysSettingOptions.Add(new SelectListItem()
                {
                    Text = options[i],
                    Value = options[i + 1],
                    Selected = (options[i + 1].ToLower() == sysSetting.SettingValue.ToLower())
                });
            }
            return sysSettingOptions;
        }

        #endregion

        #region -- Helper --

        /// <summary>
        /// A null or empty key is ignored. Without replaceExisting, the first value stored for a
        /// key is kept, which gives caller attributes priority over the builders' defaults.
        /// </summary>
        private static void MergeAttribute(this Dictionary<string, string> attrList, string key, string value, bool replaceExisting = false)
        {
            if (string.IsNullOrEmpty(key))
            {
                return;
            }
            if (replaceExisting || !attrList.ContainsKey(key))
            {
                attrList[key] = value;
            }
        }

        /// <summary>
        /// Keys are written unencoded and values are attribute-encoded, each pair followed by a
        /// space, in the dictionary's enumeration order.
        /// </summary>
        private static string ToAttributeString(this Dictionary<string, string> attrList)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var key in attrList.Keys)
            {
                sb.Append(key + "=\"" + HttpUtility.HtmlAttributeEncode(attrList[key]) + "\" ");

            }
            return sb.ToString();
        }

        private static string ToOptionString(this List<SelectListItem> optionList)
        {
            StringBuilder sb = new StringBuilder();
            foreach (SelectListItem item in optionList)
            {
                // Values are attribute-encoded and text is HTML-encoded, so option text containing
                // '<' displays literally instead of becoming markup.
                sb.AppendFormat("<option value=\"{0}\" {1}>{2}</option>", HttpUtility.HtmlAttributeEncode(item.Value), item.Selected ? "selected=\"selected\"" : "", HttpUtility.HtmlEncode(item.Text));
            }
            return sb.ToString();
        }
        #endregion

    }
}
