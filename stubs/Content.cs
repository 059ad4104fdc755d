/*
 * A stand-in for the CMS (it can't be had here): the content model and the repository interfaces
 * that the plug-in calls, with only the members it uses. ContentStore implements the interfaces.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using EPiServer.Core;
using EPiServer.DataAbstraction;

namespace EPiServer
{
    public interface IContentLoader
    {
        T Get<T>(ContentReference contentLink) where T : IContentData;

        IEnumerable<ContentReference> GetDescendents(ContentReference contentLink);
    }

    public interface IContentRepository
    {
        IEnumerable<ReferenceInformation> GetReferencesToContent(ContentReference contentLink, bool includeDescendents);
    }
}

namespace EPiServer.Core
{
    /// <summary>Points at an item by ID and, when WorkID is set, at one of its versions.</summary>
    public class ContentReference
    {
        public static readonly ContentReference WasteBasket = new ContentReference(2);

        public ContentReference(int id, int workId = 0)
        {
            ID = id;
            WorkID = workId;
        }

        public int ID { get; }

        public int WorkID { get; }

        public ContentReference ToReferenceWithoutVersion() => new ContentReference(ID);

        public override bool Equals(object obj) => obj is ContentReference other && other.ID == ID && other.WorkID == WorkID;

        public override int GetHashCode() => ID * 397 ^ WorkID;

        public static bool operator ==(ContentReference a, ContentReference b) => a?.Equals(b) ?? b is null;

        public static bool operator !=(ContentReference a, ContentReference b) => !(a == b);

        public override string ToString() => WorkID == 0 ? ID.ToString() : $"{ID}_{WorkID}";
    }

    public interface IContentData
    {
        PropertyDataCollection Property { get; }
    }

    public interface IContent : IContentData
    {
        ContentReference ContentLink { get; }

        string Name { get; }
    }

    public interface ILocalizable
    {
        IEnumerable<CultureInfo> ExistingLanguages { get; }
    }

    public interface IVersionable
    {
        VersionStatus Status { get; }

        DateTime? StopPublish { get; }
    }

    public enum VersionStatus
    {
        CheckedOut,
        Published
    }

    public enum PagePublishedStatus
    {
        Published
    }

    /// <summary>
    /// Base of the stored content. ContentLink's WorkID is the latest version's number, so an item
    /// with WorkID 3 has versions 1 to 3.
    /// </summary>
    public abstract class ContentData : IContent, ILocalizable, IVersionable
    {
        public ContentReference ContentLink { get; set; }

        public ContentReference ParentLink { get; set; }

        public string Name { get; set; }

        public IEnumerable<CultureInfo> ExistingLanguages { get; set; } = new List<CultureInfo>();

        public PropertyDataCollection Property { get; } = new PropertyDataCollection();

        public VersionStatus Status { get; set; } = VersionStatus.Published;

        public DateTime? StopPublish { get; set; }
    }

    public class PageData : ContentData
    {
    }

    public class BlockData : ContentData
    {
    }

    public class MediaData : ContentData
    {
    }

    /// <summary>Holds a property's value; a ContentReference value makes the owner refer to that item.</summary>
    public class PropertyData
    {
        public object Value { get; set; }
    }

    /// <summary>Gives null for a property the content does not have.</summary>
    public class PropertyDataCollection : Dictionary<string, PropertyData>
    {
        public new PropertyData this[string name]
        {
            get => TryGetValue(name, out var property) ? property : null;
            set => base[name] = value;
        }
    }

    public interface IPublishedStateAssessor
    {
        bool IsPublished(IContent content, PagePublishedStatus status);
    }

    public class ContentNotFoundException : Exception
    {
        public ContentNotFoundException(ContentReference contentLink) : base($"Content {contentLink} was not found.")
        {
        }
    }

    public class TypeMismatchException : Exception
    {
        public TypeMismatchException(string message) : base(message)
        {
        }
    }

    public static class TypeExtensions
    {
        /// <summary>The stand-in makes no runtime proxies, so the original type is the object's type.</summary>
        public static Type GetOriginalType(this object instance) => instance.GetType();
    }
}

namespace EPiServer.SpecializedProperties
{
    public enum LinkType
    {
        None,
        Shortcut,
        External
    }

    public class PropertyLinkType : PropertyData
    {
        public LinkType Link { get; set; }
    }
}

namespace EPiServer.DataAbstraction
{
    public class ContentType
    {
        public string Name { get; set; }

        public Type ModelType { get; set; }
    }

    public class LanguageBranch
    {
        public string LanguageID { get; set; }

        public string Name { get; set; }

        public bool Enabled { get; set; } = true;
    }

    /// <summary>One stored row: an item's version in one language branch.</summary>
    public class ContentUsage
    {
        public ContentReference ContentLink { get; set; }

        public string LanguageBranch { get; set; }
    }

    public class ReferenceInformation
    {
        public ContentReference OwnerID { get; set; }

        public string OwnerName { get; set; }

        public CultureInfo OwnerLanguage { get; set; }
    }

    public interface IContentTypeRepository
    {
        IEnumerable<ContentType> List();

        ContentType Load(string name);
    }

    public interface IContentModelUsage
    {
        IList<ContentUsage> ListContentOfContentType(ContentType contentType);
    }

    public interface ILanguageBranchRepository
    {
        IList<LanguageBranch> ListEnabled();
    }
}
