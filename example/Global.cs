/*
 * The host's part that the CMS plays for the plug-in, and no more: runs the stand-in's start-up,
 * hands its container to MVC, routes the admin-menu plug-ins, lists them on the root page, signs
 * each request in as the configured user and adds sample content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Web;
using System.Web.Compilation;
using System.Web.Configuration;
using System.Web.Mvc;
using System.Web.Routing;
using EPiServer;
using EPiServer.Framework.Initialization;
using EPiServer.PlugIn;

namespace Example
{
    public class Global : HttpApplication
    {
        public static readonly Dictionary<string, string> AdminMenu = new Dictionary<string, string>();

        protected void Application_Start(object sender, EventArgs e)
        {
            // Loads the site's assemblies, so the engine finds their modules and plug-ins.
            var assemblies = BuildManager.GetReferencedAssemblies().Cast<Assembly>().ToList();
            var engine = new InitializationEngine();
            engine.Initialize();
            SampleContent.AddTo(engine.Container.GetInstance<ContentStore>());
            DependencyResolver.SetResolver(engine.Container.GetInstance, type => new object[0]);

            var plugInAssembly = typeof(GuiPlugInAttribute).Assembly.GetName().Name;
            foreach (var type in assemblies.Where(a => a.GetReferencedAssemblies().Any(r => r.Name == plugInAssembly))
                .SelectMany(a => a.GetTypes()).Where(t => typeof(Controller).IsAssignableFrom(t)))
            {
                var plugIn = type.GetCustomAttribute<GuiPlugInAttribute>();
                if (plugIn?.Area != PlugInArea.AdminMenu)
                    continue;
                var url = "EPiServer/RaltarioContentUsage/" + plugIn.UrlFromModuleFolder;
                var controller = type.Name.Substring(0, type.Name.Length - "Controller".Length);
                RouteTable.Routes.MapRoute(url, url + "/{action}", new { controller, action = "Index" });
                AdminMenu[plugIn.DisplayName] = url;
            }
            RouteTable.Routes.MapRoute("AdminMenu", "", new { controller = "AdminMenu", action = "Index" });
        }

        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {
            Context.User = new GenericPrincipal(new GenericIdentity(WebConfigurationManager.AppSettings["SignedInUser"]),
                WebConfigurationManager.AppSettings["SignedInRoles"].Split(','));
        }
    }

    /// <summary>The root page: each admin-menu plug-in's name, linked to its page.</summary>
    public class AdminMenuController : Controller
    {
        public ActionResult Index() => Content("<html><body><h1>Admin</h1><ul>" +
            string.Concat(Global.AdminMenu.Select(p => $"<li><a href=\"{Url.Content("~/" + p.Value)}\">{HttpUtility.HtmlEncode(p.Key)}</a></li>")) +
            "</ul></body></html>", "text/html");
    }
}
