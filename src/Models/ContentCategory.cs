/*
 * Names the three content groups offered by the view model's category dropdown.
 */
using System.ComponentModel;

namespace Raltario.AdminTools.ContentUsage.Models
{
    public enum ContentCategory
    {
        [Description("pages")]
        Pages,
        [Description("blocks")]
        Blocks,
        [Description("media")]
        Media
    }
}
