/*
 * Holds the batches that an issue sync produces. Content issues and issue-page links are each
 * split into inserts, updates and deletes, and new issue pages are collected for insertion only.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Logging;
using EPiServer.Security;
using EPiServer.Web;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssueScanners

{
    internal class SyncContentIssuesResult
    {
        /// <summary>
        /// This list has a public setter, while the others are init-only, so callers may replace it
        /// after construction.
        /// </summary>
        public List<ContentIssue> ContentIssuesToInsert { get; set; } = [];
        public List<ContentIssue> ContentIssuesToUpdate { get; init; } = [];
        public List<ContentIssue> ContentIssuesToDelete { get; init; } = [];
    }

    /// <summary>
    /// Record equality compares these List properties by reference, not by their contents.
    /// </summary>
    internal record SyncIssuePageContentIssuesModel
    {
        public List<IssuePageContentIssue> IssuePageContentIssuesToInsert { get; init; } = [];
        public List<IssuePageContentIssue> IssuePageContentIssuesToUpdate { get; init; } = [];
        public List<IssuePageContentIssue> IssuePageContentIssuesToDelete { get; init; } = [];
    }

    internal record SyncIssuePagesResult
    {
        /// <summary>
        /// Every list starts empty, so callers can add items without null checks.
        /// </summary>
        public List<IssuePage> IssuePagesToInsert { get; init; } = [];
    }
}
