/*
 * A stand-in for the CMS (it can't be had here): an in-memory content store that the host fills
 * with types, languages and items, and that answers the repository interfaces the plug-in calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Core;
using EPiServer.DataAbstraction;

namespace EPiServer
{
    public class ContentStore : IContentTypeRepository, IContentLoader, IContentRepository, IContentModelUsage,
        ILanguageBranchRepository, IPublishedStateAssessor
    {
        public List<ContentType> ContentTypes { get; } = new List<ContentType>();

        public List<LanguageBranch> Languages { get; } = new List<LanguageBranch>();

        public List<ContentData> Items { get; } = new List<ContentData>();

        public IEnumerable<ContentType> List() => ContentTypes;

        public ContentType Load(string name) => ContentTypes.FirstOrDefault(t => t.Name == name);

        public IList<LanguageBranch> ListEnabled() => Languages.Where(l => l.Enabled).ToList();

        public T Get<T>(ContentReference contentLink) where T : IContentData
        {
            var content = Items.FirstOrDefault(c => c.ContentLink.ID == contentLink?.ID)
                ?? throw new ContentNotFoundException(contentLink);
            if (!(content is T))
                throw new TypeMismatchException($"Content {contentLink} is a {content.GetType().Name}, not a {typeof(T).Name}.");
            return (T)(object)content;
        }

        public IEnumerable<ContentReference> GetDescendents(ContentReference contentLink) =>
            Items.Where(c => c.ParentLink?.ID == contentLink.ID)
                .SelectMany(c => new[] { c.ContentLink }.Concat(GetDescendents(c.ContentLink)));

        /// <summary>One entry per owner language for each item with a property pointing at the content
        /// (the stand-in leaves descendants out).</summary>
        public IEnumerable<ReferenceInformation> GetReferencesToContent(ContentReference contentLink, bool includeDescendents)
        {
            return Items.Where(c => c.Property.Values.Any(p => p.Value is ContentReference target && target.ID == contentLink.ID))
                .SelectMany(c => c.ExistingLanguages.Select(l => new ReferenceInformation { OwnerID = c.ContentLink, OwnerName = c.Name, OwnerLanguage = l }))
                .ToList();
        }

        /// <summary>
        /// One row per item of the type, language branch and version. Branches are padded as a
        /// fixed-width column stores them.
        /// </summary>
        public IList<ContentUsage> ListContentOfContentType(ContentType contentType) =>
            Items.Where(c => c.GetType() == contentType.ModelType)
                .SelectMany(c => c.ExistingLanguages.SelectMany(l => Enumerable.Range(1, Math.Max(1, c.ContentLink.WorkID))
                    .Select(v => new ContentUsage { ContentLink = new ContentReference(c.ContentLink.ID, v), LanguageBranch = l.Name.PadRight(17) })))
                .ToList();

        public bool IsPublished(IContent content, PagePublishedStatus status) =>
            content is ContentData c && c.Status == VersionStatus.Published && !(c.StopPublish <= DateTime.Now);
    }
}
