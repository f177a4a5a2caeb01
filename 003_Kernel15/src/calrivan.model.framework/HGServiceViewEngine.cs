/*
 * Configures Razor view lookup so that the current default skin's folder is searched before the
 * standard Views folders, for full views, layouts and partials alike. Area views keep the usual
 * Areas layout, and only .cshtml files are considered.
 */
using System.Web.Mvc;
using calrivan.tools;

namespace calrivan.model.framework
{
    public class HGServiceViewEngine : RazorViewEngine
    {
        public HGServiceViewEngine()
        {
            AreaViewLocationFormats = new[]{"~/Areas/{2}/Views/{1}/{0}.cshtml","~/Areas/{2}/Views/Shared/{0}.cshtml"};
            AreaMasterLocationFormats = new[]{"~/Areas/{2}/Views/{1}/{0}.cshtml","~/Areas/{2}/Views/Shared/{0}.cshtml"};
            AreaPartialViewLocationFormats= new[]{"~/Areas/{2}/Views/{1}/{0}.cshtml","~/Areas/{2}/Views/Shared/{0}.cshtml"};
            // {0} is the view name and {1} the controller. WebSite.DefaultSkin is read once here,
            // so a later skin change only affects engines built afterwards.
            ViewLocationFormats = new[]{"~/Skin/" + WebSite.DefaultSkin + "/{1}/{0}.cshtml","~/Skin/" + WebSite.DefaultSkin + "/Shared/{0}.cshtml","~/Views/{1}/{0}.cshtml","~/Views/Shared/{0}.cshtml"};
            MasterLocationFormats = new[] { "~/Skin/" + WebSite.DefaultSkin + "/{1}/{0}.cshtml", "~/Skin/" + WebSite.DefaultSkin + "/Shared/{0}.cshtml", "~/Views/{1}/{0}.cshtml", "~/Views/Shared/{0}.cshtml" };
            PartialViewLocationFormats= new[] { "~/Skin/" + WebSite.DefaultSkin + "/{1}/{0}.cshtml", "~/Skin/" + WebSite.DefaultSkin + "/Shared/{0}.cshtml", "~/Views/{1}/{0}.cshtml", "~/Views/Shared/{0}.cshtml" };
            FileExtensions = new[] { "cshtml" };
        }
    }
}
