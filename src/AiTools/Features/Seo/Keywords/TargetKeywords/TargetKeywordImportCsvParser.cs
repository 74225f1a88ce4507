/*
 * Reads an uploaded CSV into keyword rows. The first record is the header, which locates the Url,
 * Keywords and optional Priority columns by name. Each later record is parsed and validated on its
 * own, and a bad record is counted and recorded as skipped with its row number and reason while
 * reading continues. Only a missing required column rejects the whole file, through ErrorMessage.
 * An empty file yields an empty result with no error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.File;
using Dorvatix.CMS.AiAssistant.File.Csv;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using static Dorvatix.CMS.AiAssistant.Infrastructure.Localization.LocalizationResources.AuditPageTargetKeyword;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Seo.Keywords.TargetKeywords;

internal class TargetKeywordImportCsvParser : ITargetKeywordImportCsvParser
{
    private ILocalizationService _localizationService;
    private const string UrlColumn = "Url";
    private const string KeywordsColumn = "Keywords";
    private const string PriorityColumn = "Priority";
    /// <summary>
    /// Used when there is no Priority column or when its cell is blank.
    /// </summary>
    private const KeywordPriority DefaultPriority = KeywordPriority.Primary;
    private static readonly string[] RequiredColumns = { UrlColumn, KeywordsColumn };

    public TargetKeywordImportCsvParser(ILocalizationService localizationService)
    {
        _localizationService = localizationService;
    }

    public async Task<TargetKeywordImportParseResult> ParseAsync(
        Stream stream,
        CancellationToken cancellationToken = default)
    {
        // Reads UTF-8 by default and detects a byte-order mark. leaveOpen is true, so disposing
        // the reader leaves the caller's stream open.
        using var reader = new StreamReader(stream, System.Text.Encoding.UTF8, true, 1024, true);

        await using var enumerator = CsvImportParser.ReadRecordsAsync(reader, cancellationToken).GetAsyncEnumerator(cancellationToken);
        var result = new TargetKeywordImportParseResult();

        if (!await enumerator.MoveNextAsync())
            return result;

        Dictionary<string, int>? columnIndexes = GetColumnIndexes(enumerator.Current.Fields, out List<string> missingColumns);

        if (missingColumns.Count != 0)
        {
            // The message lists every required column, not only the missing ones.
            result.ErrorMessage = string.Format(_localizationService.Translate(() => Import.ImportFileMissingRequiredColumns),
                string.Join(", ", RequiredColumns));

            return result;
        }

        while (await enumerator.MoveNextAsync())
        {
            // Checked outside the try block, so cancellation reaches the caller instead of being
            // recorded as a skipped row.
            cancellationToken.ThrowIfCancellationRequested();

            CsvRecord record = enumerator.Current;

            try
            {
                TargetKeywordImportRow row = ParseRow(record, columnIndexes!);
                string? validationError = ValidateRow(row, _localizationService);

                if (!string.IsNullOrWhiteSpace(validationError))
                {
                    AddSkippedRow(result, record.RowNumber, validationError);
                    continue;
                }

                result.Rows.Add(row);
            }
            catch (Exception exception)
            {
                // Any parse exception, such as an invalid priority, becomes a skipped row whose
                // reason is the exception message.
                AddSkippedRow(result, record.RowNumber, exception.Message);
            }
        }

        return result;
    }

    private static TargetKeywordImportRow ParseRow(CsvRecord record, IReadOnlyDictionary<string, int> columnIndexes)
    {
        KeywordPriority priority = DefaultPriority;

        if (columnIndexes.TryGetValue(PriorityColumn, out int priorityIndex))
        {
            string priorityValue = GetField(record.Fields, priorityIndex);

            // Enum.TryParse also accepts numbers, so IsDefined rejects numbers that name no
            // member. Names match case-insensitively, so "secondary" is accepted.
            if (!string.IsNullOrWhiteSpace(priorityValue)
                && (!Enum.TryParse(priorityValue.Trim(), true, out priority) || !Enum.IsDefined(typeof(KeywordPriority), priority)))
            {
                throw new FormatException($"Invalid priority '{priorityValue}'. Expected Primary or Secondary.");
            }
        }

        return new TargetKeywordImportRow
        {
            Url = GetField(record.Fields, columnIndexes[UrlColumn]),
            Keywords = SplitKeywords(GetField(record.Fields, columnIndexes[KeywordsColumn])),
            Priority = priority,
            RowNumber = record.RowNumber
        };
    }

    /// <summary>
    /// Header names are trimmed and matched case-insensitively, and the first of duplicate columns
    /// wins. For example, with header " url ,Keywords,URL" Url maps to index 0.
    /// </summary>
    private static Dictionary<string, int> GetColumnIndexes(IReadOnlyList<string> header, out List<string> missingColumns)
    {
        var columnIndexes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        for (var i = 0; i < header.Count; i++)
        {
            string column = header[i].Trim();

            if (!columnIndexes.ContainsKey(column))
            {
                columnIndexes[column] = i;
            }
        }

        missingColumns = RequiredColumns
            .Where(column => !columnIndexes.ContainsKey(column))
            .ToList();

        return columnIndexes;
    }

    private static string GetField(IReadOnlyList<string> fields, int index)
    {
        // Short records yield empty strings for missing cells. ValidateRow then reports these as a
        // missing URL or missing keywords.
        return index < fields.Count ? fields[index] : string.Empty;
    }

    private static string? ValidateRow(TargetKeywordImportRow row, ILocalizationService localizationService)
    {
        if (string.IsNullOrWhiteSpace(row.Url))
            return localizationService.Translate(() => Import.UrlIsMissing);

        if (row.Keywords.Count == 0)
            return localizationService.Translate(() => Import.KeywordsAreMissing);

        return null;
    }

    private static List<string> SplitKeywords(string value)
    {
        // Splits on commas, semicolons, pipes and line breaks, then trims and drops blanks. For
        // example, "seo, cms;; ai|x" gives seo, cms, ai and x.
        return value
            .Split(new[] { ',', ';', '|', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(x => x.Trim())
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .ToList();
    }

    private static void AddSkippedRow(TargetKeywordImportParseResult result, int rowNumber, string reason)
    {
        result.InvalidRowsSkipped++;
        result.SkippedRows.Add(new ImportSkippedRow
        {
            RowNumber = rowNumber,
            Reason = reason
        });
    }
}
