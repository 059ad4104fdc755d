/*
 * Holds one result row, describing either an item of the chosen type or a published item that
 * references it.
 */
using System.Collections.Generic;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Editor;

namespace Raltario.AdminTools.ContentUsage.Models
{
    public class ContentUsageDescription
    {
        public ContentUsageDescription()
        {
        }

        public ContentUsageDescription(IContent content)
        {
            ContentId = content.ContentLink.ID;
            Name = content.Name;
        }

        /// <summary>
        /// Describes a referring owner: the edit link and the single language entry come from the
        /// owner's language, and ContentId stays 0.
        /// </summary>
        public ContentUsageDescription(ReferenceInformation reference)
        {
            Name = reference.OwnerName;
            EditUrl = PageEditing.GetEditUrlForLanguage(reference.OwnerID, reference.OwnerLanguage.ToString());
            Languages = new List<string> { reference.OwnerLanguage.ToString() };
        }

        public int ContentId { get; set; }

        public string Name { get; set; }

        public string EditUrl { get; set; }

        public string ContentStatus { get; set; }

        public List<string> Languages { get; set; }

        public List<ContentUsageDescription> ReferencesInfo { get; set; }
    }
}
