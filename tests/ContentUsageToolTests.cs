using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web.Mvc;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Framework.Initialization;
using EPiServer.SpecializedProperties;
using Raltario.AdminTools.ContentUsage.Controllers;
using Raltario.AdminTools.ContentUsage.Models;
using Xunit;

namespace Raltario.AdminTools.ContentUsage.Tests
{
    public class ArticlePage : PageData { }

    public class TeaserBlock : BlockData { }

    public class ImageFile : MediaData { }

    /// <summary>Runs the stand-in's start-up, so the controller and analyzer come from its container.</summary>
    public class ContentUsageToolTests
    {
        private const string ViewPath = "~/EPiServer/RaltarioContentUsage/Views/ContentUsageAdminTool/Index.cshtml";
        /// <summary>
        /// xUnit makes a new instance of this class for each test, so no two tests share an engine,
        /// container or store.
        /// </summary>
        private readonly InitializationEngine _engine = new InitializationEngine();
        private readonly ContentStore _store;

        public ContentUsageToolTests()
        {
            // Must run before GetInstance: only the core module registers the store as a
            // singleton, and without it each GetInstance<ContentStore> would build a new, unshared
            // store.
            _engine.Initialize();
            _store = _engine.Container.GetInstance<ContentStore>();
            _store.ContentTypes.Add(new ContentType { Name = "Article", ModelType = typeof(ArticlePage) });
            _store.ContentTypes.Add(new ContentType { Name = "Teaser", ModelType = typeof(TeaserBlock) });
            _store.ContentTypes.Add(new ContentType { Name = "Image", ModelType = typeof(ImageFile) });
            _store.Languages.Add(new LanguageBranch { LanguageID = "en", Name = "English" });
            _store.Languages.Add(new LanguageBranch { LanguageID = "sv", Name = "Svenska" });
            // Disabled, so ListEnabled leaves it out, and the first test expects only en and sv as
            // language options.
            _store.Languages.Add(new LanguageBranch { LanguageID = "de", Name = "Deutsch", Enabled = false });
        }

        /// <summary>
        /// versions defaults to 0 here, unlike SampleContent's 1; the store still lists one version
        /// for it, since it uses Math.Max(1, WorkID). refersTo goes into a property named Link.
        /// </summary>
        private T Add<T>(int id, string languages, int versions = 0, ContentReference refersTo = null) where T : ContentData, new()
        {
            var content = new T
            {
                ContentLink = new ContentReference(id, versions),
                ParentLink = new ContentReference(1),
                Name = "Item " + id,
                ExistingLanguages = languages.Split(',').Select(l => new CultureInfo(l)).ToList()
            };
            if (refersTo != null)
                content.Property["Link"] = new PropertyData { Value = refersTo };
            _store.Items.Add(content);
            return content;
        }

        /// <summary>
        /// The controller is built anew on each call, so it gets whatever the container holds at
        /// that moment, including a loader swapped in by the test.
        /// </summary>
        private List<ContentUsageDescription> Results(string pages, string blocks = null, string media = null, string language = null)
        {
            var controller = _engine.Container.GetInstance<RaltarioContentUsageAdminToolController>();
            var model = (ContentUsageViewModel)((ViewResult)controller.GetContentResults(pages, blocks, media, language)).Model;
            return model.UsageResults?.ToList();
        }

        [Fact]
        public void StartUpBuildsTheControllerWhoseIndexListsTheTypesAndEnabledLanguages()
        {
            var controller = _engine.Container.GetInstance<RaltarioContentUsageAdminToolController>();

            var view = (ViewResult)controller.Index();

            var model = (ContentUsageViewModel)view.Model;
            Assert.Equal(ViewPath, view.ViewName);
            Assert.Equal(new[] { "Article" }, model.PageContentTypeOptions.Select(o => o.Text));
            Assert.Equal(new[] { "Teaser" }, model.BlockContentTypeOptions.Select(o => o.Text));
            Assert.Equal(new[] { "Image" }, model.MediaTypeOptions.Select(o => o.Text));
            Assert.Equal(new[] { "English [en]", "Svenska [sv]" }, model.LanguageOptions.Select(o => o.Text));
            Assert.Equal(new[] { "en", "sv" }, model.LanguageOptions.Select(o => o.Value));
            Assert.Null(model.UsageResults);
        }

        [Fact]
        public void ResultsListTheTypesItemsWithTheirPublishedReferrersOnly()
        {
            var block = Add<TeaserBlock>(10, "en,sv");
            Add<ArticlePage>(5, "en,sv", refersTo: block.ContentLink);
            // Item 6 is checked out, so only item 5 is expected as a referrer, once per language.
            Add<ArticlePage>(6, "en", refersTo: block.ContentLink).Status = VersionStatus.CheckedOut;

            var row = Assert.Single(Results(null, "Teaser"));

            Assert.Equal(10, row.ContentId);
            Assert.Equal("Item 10", row.Name);
            Assert.Equal("/EPiServer/CMS/?language=en&id=10", row.EditUrl);
            Assert.Equal(new[] { "<a target='_blank' href='/EPiServer/CMS/?language=en&id=10'>en</a>", "<a target='_blank' href='/EPiServer/CMS/?language=sv&id=10'>sv</a>" }, row.Languages);
            Assert.Equal("Published", row.ContentStatus);
            // The store gives one reference per owner language, so item 5 with en and sv yields
            // two entries, each with its own edit URL.
            Assert.Equal(new[] { "Item 5 en /EPiServer/CMS/?language=en&id=5", "Item 5 sv /EPiServer/CMS/?language=sv&id=5" },
                row.ReferencesInfo.Select(r => $"{r.Name} {r.Languages.Single()} {r.EditUrl}"));
        }

        [Fact]
        public void ALanguageKeepsOnlyThatBranchAndVersionsOfOneItemGiveOneRow()
        {
            // The store gives item 5 six rows (three versions in two languages) and item 7 two
            // rows; each item is still expected once, and the language "sv" must match branch
            // names the store pads to 17 characters.
            Add<ArticlePage>(5, "en,sv", versions: 3);
            Add<ArticlePage>(7, "en", versions: 2);

            Assert.Equal(new[] { 5 }, Results("Article", language: "sv").Select(r => r.ContentId));
            Assert.Equal(new[] { 5, 7 }, Results("Article", language: "en").Select(r => r.ContentId));
            Assert.Equal(new[] { 5, 7 }, Results("Article").Select(r => r.ContentId));
        }

        [Fact]
        public void StatusTellsVersionStatusExpiryTrashAndShortcutType()
        {
            Add<ArticlePage>(5, "en");
            // Stopped a day ago, so it is expected to read as Published,Expired.
            Add<ArticlePage>(6, "en").StopPublish = DateTime.Now.AddDays(-1);
            var trashed = Add<ArticlePage>(8, "en");
            trashed.ParentLink = ContentReference.WasteBasket;
            trashed.Status = VersionStatus.CheckedOut;
            Add<ArticlePage>(9, "en").Property["PageShortcutType"] = new PropertyLinkType { Link = LinkType.External };

            // The expected order is the order the items were added to the store.
            Assert.Equal(new[] { "Published", "Published,Expired", "CheckedOut,Trash", "Published,Shortcut Type - External" },
                Results("Article").Select(r => r.ContentStatus));
        }

        [Fact]
        public void TheLastChosenDropdownWinsAndNoneGivesNoResults()
        {
            Add<ArticlePage>(5, "en");
            Add<ImageFile>(20, "en");

            // With all three types chosen, only the media type's items are expected; empty strings
            // for all three give null rather than an empty list.
            Assert.Equal(new[] { 20 }, Results("Article", "Teaser", "Image").Select(r => r.ContentId));
            Assert.Null(Results("", "", ""));
        }

        [Fact]
        public void AnUnknownTypeNameGivesNoRows()
        {
            Add<ArticlePage>(5, "en");

            // Load gives null for an unknown name, and the expected result is an empty list, not
            // null.
            Assert.Empty(Results("Unknown"));
        }

        [Fact]
        public void AReferrerThatCannotBeLoadedGivesAnEmptyRowInsteadOfAnError()
        {
            var block = Add<TeaserBlock>(10, "en");
            Add<ArticlePage>(5, "en", refersTo: block.ContentLink);
            // A loader that knows the block but not its referrer, as when an owner is gone but its
            // reference is still indexed.
            var staleLoader = new ContentStore();
            staleLoader.Items.Add(block);
            // AddSingleton replaces the IContentLoader mapping, so the controller built in Results
            // loads with staleLoader, whose Get throws ContentNotFoundException for item 5; one
            // row with default values is expected instead of an exception.
            _engine.Container.AddSingleton<IContentLoader>(staleLoader);

            var row = Assert.Single(Results(null, "Teaser"));

            Assert.Equal(0, row.ContentId);
            Assert.Null(row.Name);
            Assert.Null(row.ReferencesInfo);
        }
    }
}
