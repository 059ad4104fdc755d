/*
 * Defines the operations the admin controller uses: listing page, block and media types, and
 * describing every item of a type together with the published items that reference it. The default
 * implementation is registered as scoped at start-up.
 */
using System;
using System.Collections.Generic;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using Raltario.AdminTools.ContentUsage.Models;

namespace Raltario.AdminTools.ContentUsage.Services
{
    public interface IContentUsageAnalyzer
    {
        IEnumerable<ContentType> GetAvailablePageTypes();

        IEnumerable<ContentType> GetAvailableBlockTypes();

        IEnumerable<ContentType> GetAvailableMediaTypes();

        IEnumerable<ContentUsageDescription> GetReferencedContentUsageInformation(IContent content, Type currentContentType);

        IEnumerable<ContentUsageDescription> GetReferencedContentUsageInformation(string contentTypeName, string language);

        ContentUsageDescription GetContentDescriptionForContentUsage(EPiServer.DataAbstraction.ContentUsage contentUsage, Type currentContentType);
    }
}
