/*
 * A little sample content for the stand-in's store: types, languages and items that exercise the tool.
 */
using System;
using System.Globalization;
using System.Linq;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.SpecializedProperties;

namespace Example
{
    /// <summary>
    /// Registered below under its class name, so the admin tool lists it as a page type, as it does
    /// the two classes after it as a block type and a media type.
    /// </summary>
    public class StandardPage : PageData { }

    public class TeaserBlock : BlockData { }

    public class ImageFile : MediaData { }

    public static class SampleContent
    {
        /// <summary>
        /// Adds the types first, then three language branches, of which only English and Svenska
        /// are enabled, then six items with fixed IDs so that property values can point at them by
        /// ID.
        /// </summary>
        public static void AddTo(ContentStore store)
        {
            foreach (var type in new[] { typeof(StandardPage), typeof(TeaserBlock), typeof(ImageFile) })
                store.ContentTypes.Add(new ContentType { Name = type.Name, ModelType = type });
            store.Languages.Add(new LanguageBranch { LanguageID = "en", Name = "English" });
            store.Languages.Add(new LanguageBranch { LanguageID = "sv", Name = "Svenska" });
            store.Languages.Add(new LanguageBranch { LanguageID = "de", Name = "Deutsch", Enabled = false });

            var teaser = Add<TeaserBlock>(store, 10, "Teaser", "en,sv");
            var logo = Add<ImageFile>(store, 20, "Logo", "en");
            // With versions: 3, ContentLink is 5_3, so the store lists versions 1 to 3 in each of
            // its two languages, six usage rows for this one item.
            var start = Add<StandardPage>(store, 5, "Start", "en,sv", versions: 3);
            // A ContentReference value makes Start a referrer of the teaser and of the logo, once
            // for each of Start's two languages.
            start.Property["Teaser"] = new PropertyData { Value = teaser.ContentLink };
            start.Property["Logo"] = new PropertyData { Value = logo.ContentLink };
            var news = Add<StandardPage>(store, 6, "News (draft)", "en");
            // CheckedOut makes IsPublished false for this page.
            news.Status = VersionStatus.CheckedOut;
            news.Property["Teaser"] = new PropertyData { Value = teaser.ContentLink };
            // A stop-publish date a week back also makes IsPublished false.
            Add<StandardPage>(store, 7, "Old campaign", "en,sv").StopPublish = DateTime.Now.AddDays(-7);
            // WasteBasket is ID 2, so this item's parent is the trash rather than ID 1.
            Add<StandardPage>(store, 8, "Deleted page", "en").ParentLink = ContentReference.WasteBasket;
            Add<StandardPage>(store, 9, "Partner site", "en").Property["PageShortcutType"] = new PropertyLinkType { Link = LinkType.External };
        }

        private static T Add<T>(ContentStore store, int id, string name, string languages, int versions = 1) where T : ContentData, new()
        {
            var content = new T
            {
                ContentLink = new ContentReference(id, versions),
                ParentLink = new ContentReference(1),
                Name = name,
                ExistingLanguages = languages.Split(',').Select(l => new CultureInfo(l)).ToList()
            };
            store.Items.Add(content);
            return content;
        }
    }
}
