/*
 * Carries the dropdown options and the result rows between the controller and the admin view.
 */
using System.Collections.Generic;
using System.Web.Mvc;
using System.Web.UI.WebControls;

namespace Raltario.AdminTools.ContentUsage.Models
{
    public class ContentUsageViewModel
    {
        /// <summary>
        /// Built anew from the enum on each read, so the controller never sets it.
        /// </summary>
        public SelectList ContentCategoryOptions => new SelectList(typeof(ContentCategory).GetEnumValues());

        public SelectList PageContentTypeOptions { get; set; }

        public SelectList BlockContentTypeOptions { get; set; }

        public SelectList MediaTypeOptions { get; set; }

        public IEnumerable<ListItem> LanguageOptions { get; set; }

        public IEnumerable<ContentUsageDescription> UsageResults { get; set; }
    }
}
