/*
 * Serves the admin-menu page where web administrators pick a content type and a language and see
 * where that type is used. Index renders the form with type lists from the analyzer and languages
 * from the language repository. A POST to GetContentResults runs the analyzer for the chosen type
 * and renders Index again with the results. Dropdown values are content type names and language
 * IDs, which is what the analyzer's string lookup expects.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Mvc;
using System.Web.UI.WebControls;
using EPiServer.DataAbstraction;
using EPiServer.Logging;
using EPiServer.PlugIn;
using EPiServer.Shell;
using Raltario.AdminTools.ContentUsage.Models;
using Raltario.AdminTools.ContentUsage.Services;

namespace Raltario.AdminTools.ContentUsage.Controllers
{
    /// <summary>
    /// Adds the tool to the CMS admin menu; the Authorize attribute limits every action to the
    /// WebAdmins role.
    /// </summary>
    [GuiPlugIn(
    DisplayName = "Find Content Usages",
    UrlFromModuleFolder = "ContentUsageAdminTool",
    Area = PlugInArea.AdminMenu)
    ]
    [Authorize(Roles = "WebAdmins")]
    public class RaltarioContentUsageAdminToolController : Controller
    {
        private readonly IContentUsageAnalyzer _contentUsageAnalyzer;
        private readonly ILanguageBranchRepository _languageBranchRepository;
        private static readonly ILogger logger = LogManager.GetLogger(typeof(RaltarioContentUsageAdminToolController));
        private static readonly Regex cmsRegex = new Regex("/cms/$", RegexOptions.IgnoreCase);

        public RaltarioContentUsageAdminToolController(
            IContentUsageAnalyzer contentUsageAnalyzer,
            ILanguageBranchRepository languageBranchRepository)
        {
            _contentUsageAnalyzer = contentUsageAnalyzer;
            _languageBranchRepository = languageBranchRepository;
        }

        /// <summary>
        /// Each non-empty dropdown overwrites UsageResults, so the last one wins: if a page type
        /// and a media type both arrive, only media results show. With none set, UsageResults stays
        /// null, and a null language means all languages.
        /// </summary>
        [HttpPost]
        public ActionResult GetContentResults(string ddlPages, string ddlBlocks, string ddlMedia, string ddlLanguage = null)
        {
            var viewModel = BuildViewModel();

            if (!string.IsNullOrEmpty(ddlPages))
            {
                viewModel.UsageResults = _contentUsageAnalyzer.GetReferencedContentUsageInformation(ddlPages, ddlLanguage);
            }

            if (!string.IsNullOrEmpty(ddlBlocks))
            {
                viewModel.UsageResults = _contentUsageAnalyzer.GetReferencedContentUsageInformation(ddlBlocks, ddlLanguage);
            }

            if (!string.IsNullOrEmpty(ddlMedia))
            {
                viewModel.UsageResults = _contentUsageAnalyzer.GetReferencedContentUsageInformation(ddlMedia, ddlLanguage);
            }

            // Calls Index directly with the filled model; its options are already set, so Index
            // renders it without rebuilding.
            return Index(viewModel);
        }

        private ContentUsageViewModel BuildViewModel()
        {
            var viewModel = new ContentUsageViewModel();

            // ListItem(name) sets both text and value to the type name, and SelectList shows items
            // through ToString, so the posted value is the name the analyzer loads by.
            viewModel.PageContentTypeOptions = new SelectList(_contentUsageAnalyzer.GetAvailablePageTypes().Select(p => new ListItem(p.Name)));
            viewModel.BlockContentTypeOptions = new SelectList(_contentUsageAnalyzer.GetAvailableBlockTypes().Select(p => new ListItem(p.Name)));
            viewModel.MediaTypeOptions = new SelectList(_contentUsageAnalyzer.GetAvailableMediaTypes().Select(p => new ListItem(p.Name)));
            // Lists only enabled languages, shown as name plus ID with the ID as value; that ID is
            // compared with each usage row's trimmed language branch.
            viewModel.LanguageOptions = _languageBranchRepository.ListEnabled().Select(x => new ListItem($"{x.Name} [{x.LanguageID}]", x.LanguageID));

            return viewModel;
        }

        public ActionResult Index(ContentUsageViewModel viewModel = null)
        {
            try
            {
                // A model that is null or lacks any of the three type lists is replaced with a
                // freshly built one.
                if (viewModel == null ||
                    viewModel.PageContentTypeOptions == null ||
                    viewModel.BlockContentTypeOptions == null ||
                    viewModel.MediaTypeOptions == null)
                {
                    viewModel = BuildViewModel();
                }

                return View(GetViewLocation("Index"), viewModel);
            }
            catch (Exception x)
            {
                logger.Error("Failed to render view to display Content Usage Tool.", x);
                // Rethrows after logging so the failure still reaches MVC's error handling.
                throw;
            }
        }

        private static string GetViewLocation(string viewName)
        {
            // Views are looked up under the protected module root, not the default Views folder.
            return $"{Paths.ProtectedRootPath}RaltarioContentUsage/Views/ContentUsageAdminTool/{viewName}.cshtml";
        }
    }
}
