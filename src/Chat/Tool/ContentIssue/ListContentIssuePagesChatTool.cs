/*
 * Exposes a read-only chat tool that the assistant's model can call to list pages with stored
 * content issues. The model sees the name, description and JSON-schema parameters from Definition.
 * When it calls the tool, ExecuteAsync hands the raw arguments to the injected
 * ListContentIssuePagesService and returns that service's string unchanged. Instances hold only
 * the service, and the schema tables are static and shared.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.ServiceConnectors;

namespace Dorvatix.CMS.AiAssistant.Chat.Tool.ContentIssue
{
    internal sealed class ListContentIssuePagesChatTool : IChatTool
    {
        private readonly ListContentIssuePagesService _service;

        public ListContentIssuePagesChatTool(ListContentIssuePagesService service)
        {
            _service = service;
        }

        /// <summary>
        /// Both content issue tools return this same group string, so anything that groups tools by
        /// it treats them together; Scope is what tells them apart.
        /// </summary>
        public string ChatToolGroup => "content_issues";

        public ChatToolScope Scope => ChatToolScopes.ListContentIssuePages;

        /// <summary>
        /// A new definition is built on each read, but Parameters is one shared static dictionary,
        /// so changing the returned schema would change it for every later read. The description is
        /// the model's only picture of the output shape, so it needs to match what the service
        /// returns.
        /// </summary>
        public AiChatToolDefinition Definition =>
            new AiChatToolDefinition
            {
                Name = "list_content_issue_pages",
                Description =
                    "List pages on the current site that have saved ContentIssue records for the selected language and "
                    + "issue types. Defaults to unresolved issues and returns pages ordered by descending matching issue "
                    + "count. Counts distinct ContentIssue records linked to each page. Results are paginated and "
                    + "coverage reports which selected issue profiles have been scanned. This does not scan or change "
                    + "content. Return { \"status\": \"ok|partial\", \"site_definition_id\": \"...\", "
                    + "\"language\": \"...\", \"issue_types\": [], \"resolution_filter\": \"unresolved|resolved|all\", "
                    + "\"coverage\": { \"complete\": true, \"profiles\": [] }, \"pagination\": { \"page\": 1, "
                    + "\"page_size\": 20, \"total_count\": 0, \"has_more\": false }, \"pages\": "
                    + "[{ \"content_id\": 0, \"provider_name\": null, \"name\": \"...\", \"language\": \"...\", "
                    + "\"total_issue_count\": 0, \"issue_counts\": {} }] }. Empty results use the same shape "
                    + "with pages=[]. On failure, return { \"status\": \"error\", \"error\": \"<error code>\" }.",
                Parameters = Parameters
            };

        /// <summary>
        /// No parsing or range checking happens here: only call.Arguments reach the service, and
        /// this class enforces none of the schema's minimum and maximum values.
        /// </summary>
        public Task<string> ExecuteAsync(
            ChatToolExecutionContext context,
            AiChatToolCall call,
            CancellationToken cancellationToken)
        {
            return _service.ExecuteAsync(context, call.Arguments, cancellationToken);
        }

        /// <summary>
        /// Must stay above Parameters, because static field initializers run in textual order;
        /// placed below it, this field would still be null when the enum is built. Unlike the
        /// page-level tool's schema, this list has no introduction value.
        /// </summary>
        private static readonly string[] IssueTypeNames = new[]
        {
            "alt_text", "meta_title", "meta_description", "faq"
        };

        /// <summary>
        /// Every property is required while its type also allows null, so the model sends every key
        /// and uses null to get the default. For example, page null and page_size null mean page 1
        /// with 20 results. additionalProperties false rejects any other key.
        /// </summary>
        private static readonly Dictionary<string, object> Parameters = new Dictionary<string, object>
        {
            ["type"] = "object",
            ["properties"] = new Dictionary<string, object>
            {
                ["language"] = new Dictionary<string, object>
                {
                    ["type"] = new[] { "string", "null" },
                    ["description"] = "Optional language. Defaults to the language of the page currently open in the editor."
                },
                ["issue_types"] = new Dictionary<string, object>
                {
                    ["type"] = new[] { "array", "null" },
                    ["items"] = new Dictionary<string, object>
                    {
                        ["type"] = "string",
                        ["enum"] = IssueTypeNames
                    },
                    ["description"] = "Issue types to include. Null includes all supported types."
                },
                ["resolution_filter"] = new Dictionary<string, object>
                {
                    ["type"] = new[] { "string", "null" },
                    ["enum"] = new[] { "unresolved", "resolved", "all", null },
                    ["description"] = "Defaults to unresolved when null."
                },
                ["page"] = new Dictionary<string, object>
                {
                    ["type"] = new[] { "integer", "null" },
                    ["minimum"] = 1,
                    ["description"] = "One-based page number. Defaults to 1."
                },
                ["page_size"] = new Dictionary<string, object>
                {
                    ["type"] = new[] { "integer", "null" },
                    ["minimum"] = 1,
                    ["maximum"] = 50,
                    ["description"] = "Maximum pages to return. Defaults to 20."
                }
            },
            ["required"] = new[] { "language", "issue_types", "resolution_filter", "page", "page_size" },
            ["additionalProperties"] = false
        };
    }
}
