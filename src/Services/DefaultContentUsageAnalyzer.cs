/*
 * Answers the admin tool's queries using the content type repository, the content loader,
 * reference lookups and a published-state check. The controller first fills its type lists from
 * the three GetAvailable methods. It then calls the string overload of
 * GetReferencedContentUsageInformation, which takes every usage row of the chosen type, keeps one
 * row per content ID and maps each through GetContentDescriptionForContentUsage. That method
 * builds edit links and a status string, and uses the IContent overload to find published items
 * that reference the content. Failed lookups are logged and become an empty description instead of
 * an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Editor;
using EPiServer.Logging;
using EPiServer.SpecializedProperties;
using Raltario.AdminTools.ContentUsage.Models;

namespace Raltario.AdminTools.ContentUsage.Services
{
    public class DefaultContentUsageAnalyzer : IContentUsageAnalyzer
    {
        private readonly IContentTypeRepository _contentTypeRepository;
        private readonly IContentRepository _contentRepository;
        private readonly IContentLoader _contentLoader;
        private readonly IPublishedStateAssessor _publishedStateAssessor;
        private readonly IContentModelUsage _contentModelUsage;
        /// <summary>
        /// Every exception caught in this class is logged through this logger and then swallowed,
        /// not rethrown.
        /// </summary>
        private readonly ILogger _log = LogManager.GetLogger(typeof(DefaultContentUsageAnalyzer));

        public DefaultContentUsageAnalyzer(IContentTypeRepository contentTypeRepository,
            IContentRepository contentRepository,
            IContentLoader contentLoader,
            IPublishedStateAssessor publishedStateAssessor,
            IContentModelUsage contentModelUsage)
        {
            _contentTypeRepository = contentTypeRepository;
            _contentRepository = contentRepository;
            _contentLoader = contentLoader;
            _publishedStateAssessor = publishedStateAssessor;
            _contentModelUsage = contentModelUsage;
        }

        /// <summary>
        /// Keeps types whose model class derives from BlockData. A type with no model class has a
        /// null ModelType, for which IsAssignableFrom returns false, so it drops out; the page and
        /// media filters below behave the same way.
        /// </summary>
        public IEnumerable<ContentType> GetAvailableBlockTypes()
        {
            return _contentTypeRepository.List().Where(c => typeof(BlockData).IsAssignableFrom(c.ModelType));
        }

        public IEnumerable<ContentType> GetAvailablePageTypes()
        {
            return _contentTypeRepository.List().Where(c => typeof(PageData).IsAssignableFrom(c.ModelType));
        }

        public IEnumerable<ContentType> GetAvailableMediaTypes()
        {
            return _contentTypeRepository.List().Where(c => typeof(MediaData).IsAssignableFrom(c.ModelType));
        }

        /// <summary>
        /// currentContentType only decides whether references are gathered; it does not affect the
        /// name, links or status.
        /// </summary>
        public ContentUsageDescription GetContentDescriptionForContentUsage(EPiServer.DataAbstraction.ContentUsage contentUsage, Type currentContentType)
        {
            if (contentUsage == null)
                throw new ArgumentNullException(nameof(contentUsage));

            try
            {
                // Dropping the version makes the loader return its default version of the item,
                // not the version the usage row pointed at.
                var content = _contentLoader.Get<IContent>(contentUsage.ContentLink.ToReferenceWithoutVersion());

                var result = new ContentUsageDescription(content);

                // Null when the content is not ILocalizable; the edit URL then gets a null
                // language and the language list stays empty.
                var availableLanguages = (content as ILocalizable)?.ExistingLanguages.Select(l => l.Name);

                // The main edit link opens the first language ExistingLanguages yields, e.g. [sv,
                // en] gives an sv link.
                result.EditUrl = PageEditing.GetEditUrlForLanguage(content?.ContentLink, availableLanguages?.FirstOrDefault());

                result.Languages = GetLanguagesAsLinks(availableLanguages, content.ContentLink);

                result.ContentStatus = GetContentStatus(content);

                // ToList runs the reference lookups now, inside the try, so a failure there lands
                // in the catches below.
                result.ReferencesInfo = GetReferencedContentUsageInformation(content, currentContentType).ToList();

                return result;
            }
            catch (TypeMismatchException tx)
            {
                _log.Error("Type mismatch error getting description of content usage.", tx);
            }
            catch (ContentNotFoundException cx)
            {
                _log.Error("Content not found when getting description of provided content usage.", cx);
            }
            catch (Exception x)
            {
                _log.Error("Unknown error description of provided content usage.", x);
            }

            // Fallback after any caught exception: ContentId 0 and null name, links, status and
            // lists, so one broken item does not abort the listing.
            return new ContentUsageDescription();
        }

        public IEnumerable<ContentUsageDescription> GetReferencedContentUsageInformation(IContent content, Type currentContentType)
        {
            var result = new List<ContentUsageDescription>();

            // GetOriginalType unwraps the runtime proxy class. Only an exact match with the
            // selected model type gathers references, so content of a derived model type gets an
            // empty list.
            if (content.GetOriginalType() != currentContentType)
            {
                return result;
            }

            // false leaves out references to the content's descendants.
            var referenceInformation = _contentRepository.GetReferencesToContent(content.ContentLink, false);

            foreach (var reference in referenceInformation)
            {
                // Each owner is loaded separately; a missing owner throws, and in the caller this
                // turns the whole description into the empty fallback.
                var refContent = _contentLoader.Get<IContent>(reference.OwnerID);

                // Only owners in the Published state are listed; drafts and other unpublished
                // referrers are skipped.
                if (_publishedStateAssessor.IsPublished(refContent, PagePublishedStatus.Published))
                {
                    result.Add(new ContentUsageDescription(reference));
                }
            }

            return result;
        }

        public IEnumerable<ContentUsageDescription> GetReferencedContentUsageInformation(string contentTypeName, string language)
        {
            // The name comes from the controller's dropdown; an unknown name loads null and yields
            // an empty list.
            var contentType = _contentTypeRepository.Load(contentTypeName);

            if (contentType != null)
            {
                var contentUsageInformation = _contentModelUsage.ListContentOfContentType(contentType);

                if (!string.IsNullOrEmpty(language))
                {
                    // Trims the stored branch before an exact, case-sensitive compare. E.g. rows
                    // for item 42 in en (two versions) and sv: language sv keeps the sv row; with
                    // no language, grouping keeps whichever of the three comes first.
                    contentUsageInformation = contentUsageInformation.Where(u => u.LanguageBranch?.Trim() == language).ToList();
                }

                // Select based on contentlink.id to eliminate multiple versions of the same content
                contentUsageInformation = contentUsageInformation
                    .GroupBy(c => c.ContentLink.ID)
                    .Select(g => g.First()).ToList();

                // Select is lazy, so each description, with its loads and reference lookups, is
                // built only when the caller enumerates the result, and again on each further
                // enumeration.
                return contentUsageInformation.Select(u => GetContentDescriptionForContentUsage(u, contentType.ModelType));
            }

            return new List<ContentUsageDescription>();
        }

        /// <summary>
        /// Returns one anchor element per language that opens that language's editor in a new tab,
        /// with the language name as link text. A null link or no languages gives an empty list.
        /// </summary>
        private List<string> GetLanguagesAsLinks(IEnumerable<string> languages, ContentReference contentLink)
        {
            var result = new List<string>();

            if (contentLink == null)
            {
                return result;
            }

            if (languages != null && languages.Any())
            {
                foreach (var languageName in languages)
                {
                    var languageUrl = PageEditing.GetEditUrlForLanguage(contentLink, languageName);
                    var languageReference = "<a target='_blank' href='" + languageUrl + "'>" + languageName + "</a>";
                    result.Add(languageReference);
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the status text: version status, expired, trash and shortcut type.
        /// </summary>
        private string GetContentStatus(IContent content)
        {
            var result = new List<string>();
            try
            {
                // Pages, blocks and media all carry their version status and stop date through
                // IVersionable, so the status is built for every content type the tool lists.
                var versionable = _contentLoader.Get<IContent>(content.ContentLink) as IVersionable;
                result.Add(versionable.Status.ToString());

                // StopPublish is nullable; with no stop date the lifted comparison is false, so
                // only a stop time now or in the past adds Expired.
                if (versionable?.StopPublish <= DateTime.Now)
                    result.Add("Expired");

                // Walks every descendant of the trash for each item checked.
                var isInWaste = _contentLoader.GetDescendents(ContentReference.WasteBasket)
                    .Any(x => x == content.ContentLink);

                if (isInWaste)
                    result.Add("Trash");

                // The as-cast gives null when the property is absent or of another type, which
                // skips this part; an External link, for example, adds "Shortcut Type - External".
                var shortcutType = content.Property["PageShortcutType"] as PropertyLinkType;
                if (shortcutType != null && shortcutType.Link != LinkType.None)
                    result.Add($"Shortcut Type - {shortcutType.Link}");
            }
            catch (TypeMismatchException tx)
            {
                _log.Error("Type mismatch error checking content status", tx);
            }
            catch (ContentNotFoundException cx)
            {
                _log.Error("Content not found error when checking content status", cx);
            }
            catch (Exception x)
            {
                _log.Error("Unknown error when checking content status", x);
            }

            // Parts added before an exception are still returned, joined by commas without spaces,
            // e.g. Published,Expired.
            return string.Join(",", result);
        }
    }
}
