/*
 * Lets a controller method carry a permission setting and finds that setting for an action name by
 * reflection. GetAttribute gathers the public instance methods whose action name matches, then
 * picks one overload by the current HTTP verb through AcceptsHttpMethod, or falls back to the
 * first candidate carrying the attribute. ActionName, NonAction, AcceptVerbs and Http<Verb>
 * attributes are recognised only by type name and read through reflection, so any attribute class
 * with such a name is treated the same way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Web;

namespace calrivan.entity.framework
{
    /// <summary>
    /// 控制器方法的权限检查设置
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class UserRightAttribute : Attribute
    {
        /// <summary>
        /// Only an explicit CheckRight = false gives false; a bare [UserRight] has CheckRight true.
        /// </summary>
        public UserRightAttribute()
        {
            this.CheckRight = true;
        }

        public bool CheckRight { get; set; }
        public string ReplaceAction { get; set; }

        /// <summary>
        /// 取控制器中名为 actionName（不区分大小写，识别 [ActionName]、跳过 [NonAction]）的方法上的 UserRightAttribute，没有时返回 null。
        /// 同名重载的选择：能取得当前请求的 HTTP 谓词时，与 MVC 选择方法的方式一致，取 [HttpGet]/[HttpPost]/[AcceptVerbs] 等谓词特性
        /// 与当前谓词相符的第一个重载，没有时取未标谓词特性的第一个重载，并返回该重载上的特性（可能为 null）；
        /// 取不到请求（或没有相符的重载）时，返回第一个带有 UserRightAttribute 的重载上的特性。
        /// </summary>
        public static UserRightAttribute GetAttribute(Type controllerType, string controllerName, string actionName)
        {
            if (controllerType == null || string.IsNullOrEmpty(actionName))
                return null;

            List<MethodInfo> candidates = new List<MethodInfo>();
            // Without DeclaredOnly this also returns public instance methods inherited from base
            // classes, so base-controller actions are found too.
            foreach (MethodInfo method in controllerType.GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                // IsSpecialName drops property and event accessors and operators; open generic
                // methods are skipped as well.
                if (method.IsSpecialName || method.ContainsGenericParameters)
                    continue;
                if (FindAttribute(method, "NonActionAttribute") != null)
                    continue;
                if (string.Equals(GetActionName(method), actionName, StringComparison.OrdinalIgnoreCase))
                    candidates.Add(method);
            }
            if (candidates.Count == 0)
                return null;

            // Example: Edit() with [HttpGet] and Edit(model) with [HttpPost]; on a POST the first
            // pass picks Edit(model). With no POST overload, the second pass takes the first
            // overload without verb attributes; if every overload declares other verbs, nothing is
            // selected and the loop below runs.
            string httpMethod = GetCurrentHttpMethod();
            if (!string.IsNullOrEmpty(httpMethod))
            {
                MethodInfo selected = null;
                foreach (MethodInfo method in candidates)
                {
                    if (AcceptsHttpMethod(method, httpMethod) == true)
                    {
                        selected = method;
                        break;
                    }
                }
                if (selected == null)
                {
                    foreach (MethodInfo method in candidates)
                    {
                        if (AcceptsHttpMethod(method, httpMethod) == null)
                        {
                            selected = method;
                            break;
                        }
                    }
                }
                // Returns even when the chosen overload has no attribute, so the result stays tied
                // to that overload rather than borrowing another overload's setting.
                if (selected != null)
                    return GetUserRight(selected);
            }

            foreach (MethodInfo method in candidates)
            {
                UserRightAttribute attribute = GetUserRight(method);
                if (attribute != null)
                    return attribute;
            }
            return null;
        }

        private static UserRightAttribute GetUserRight(MethodInfo method)
        {
            // inherit true also finds the attribute on a base method this method overrides, in
            // line with Inherited = true in the usage.
            return (UserRightAttribute)Attribute.GetCustomAttribute(method, typeof(UserRightAttribute), true);
        }

        private static string GetCurrentHttpMethod()
        {
            try
            {
                HttpContext context = HttpContext.Current;
                // context.Request throws HttpException when no request is available in this
                // context; that case and a missing HttpContext both give null, which sends
                // GetAttribute to its fallback.
                return context == null ? null : context.Request.HttpMethod;
            }
            catch (HttpException)
            {
                return null;
            }
        }

        private static string GetActionName(MethodInfo method)
        {
            Attribute actionNameAttribute = FindAttribute(method, "ActionNameAttribute");
            if (actionNameAttribute != null)
            {
                // A missing or empty Name falls back to the method name, so [ActionName("Save")]
                // on SaveData matches "Save" but not "SaveData".
                PropertyInfo nameProperty = actionNameAttribute.GetType().GetProperty("Name");
                string name = nameProperty == null ? null : nameProperty.GetValue(actionNameAttribute, null) as string;
                if (!string.IsNullOrEmpty(name))
                    return name;
            }
            return method.Name;
        }

        /// <summary>
        /// 方法是否接受该 HTTP 谓词：true/false 按谓词特性判断，方法没有谓词特性时为 null
        /// </summary>
        private static bool? AcceptsHttpMethod(MethodInfo method, string httpMethod)
        {
            // Tracks whether any verb attribute exists, because false (has verb attributes, none
            // match) and null (has none) lead GetAttribute to different passes.
            bool hasVerbAttribute = false;
            foreach (Attribute attribute in Attribute.GetCustomAttributes(method, true))
            {
                string typeName = attribute.GetType().Name;
                if (typeName == "AcceptVerbsAttribute")
                {
                    hasVerbAttribute = true;
                    PropertyInfo verbsProperty = attribute.GetType().GetProperty("Verbs");
                    // Each item of Verbs is compared by its ToString text ignoring case, and the
                    // first match returns true at once.
                    IEnumerable verbs = verbsProperty == null ? null : verbsProperty.GetValue(attribute, null) as IEnumerable;
                    if (verbs != null)
                    {
                        foreach (object verb in verbs)
                        {
                            if (verb != null && string.Equals(verb.ToString(), httpMethod, StringComparison.OrdinalIgnoreCase))
                                return true;
                        }
                    }
                }
                else if (typeName.Length > "HttpAttribute".Length && typeName.StartsWith("Http", StringComparison.Ordinal)
                    && typeName.EndsWith("Attribute", StringComparison.Ordinal))
                {
                    hasVerbAttribute = true;
                    // Strips "Http" and "Attribute": HttpPostAttribute has length 17, Substring(4,
                    // 17 - 4 - 9) gives "Post", which matches "POST" ignoring case; the length
                    // test above keeps the verb non-empty.
                    string verb = typeName.Substring(4, typeName.Length - 4 - "Attribute".Length);
                    if (string.Equals(verb, httpMethod, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }
            if (hasVerbAttribute)
                return false;
            return null;
        }

        private static Attribute FindAttribute(MethodInfo method, string attributeTypeName)
        {
            // Returns the first attribute whose short type name equals the given name, ignoring
            // namespace and including inherited attributes.
            foreach (Attribute attribute in Attribute.GetCustomAttributes(method, true))
            {
                if (attribute.GetType().Name == attributeTypeName)
                    return attribute;
            }
            return null;
        }
    }
}
