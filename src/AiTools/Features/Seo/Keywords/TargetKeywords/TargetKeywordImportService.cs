/*
 * Runs one target keyword import at a time. Starting reads and checks the uploaded CSV while the
 * request still holds the file (step 1); the rest runs in the background with services from its
 * own scope: repeated keywords of a row are kept once (step 2), then each row's URL is routed to
 * its page and language and the keywords are created through ITargetKeywordService, after the
 * page's existing keywords are removed when the input asks for it (step 3). Status and cancel act
 * on that single import, which stays readable after it ends.
 */
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Apis;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Apis.TargetKeywords;
using Dorvatix.CMS.AiAssistant.File;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using EPiServer;
using EPiServer.Core;
using EPiServer.Web.Routing;
using Microsoft.Extensions.DependencyInjection;
using static Dorvatix.CMS.AiAssistant.Infrastructure.Localization.LocalizationResources.AuditPageTargetKeyword;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Seo.Keywords.TargetKeywords;

internal class TargetKeywordImportService(
    ITargetKeywordImportCsvParser parser,
    ILocalizationService localizationService,
    IServiceScopeFactory scopeFactory) : ITargetKeywordImportService
{
    private static readonly object _lock = new();
    private static TargetKeywordImportStatus _status = new();
    private static CancellationTokenSource? _cancellation;

    public async Task<StartTargetKeywordImportResponse> ImportAsync(TargetKeywordImportFileInput input)
    {
        if (input.FileStream is null)
        {
            return Failed<StartTargetKeywordImportResponse>(localizationService.Translate(() => Import.FileIsRequired));
        }

        if (string.IsNullOrWhiteSpace(input.FileName))
        {
            return Failed<StartTargetKeywordImportResponse>(localizationService.Translate(() => Import.FileNameIsRequired));
        }

        if (!string.Equals(Path.GetExtension(input.FileName), ".csv", StringComparison.OrdinalIgnoreCase))
        {
            return Failed<StartTargetKeywordImportResponse>(localizationService.Translate(() => Import.OnlyCsvKeywordImportFilesAreSupported));
        }

        TargetKeywordImportStatus status;
        CancellationTokenSource cancellation;
        lock (_lock)
        {
            if (_status.IsRunning)
            {
                return Failed<StartTargetKeywordImportResponse>(localizationService.Translate(() => Import.AnotherKeywordImportIsAlreadyRunning));
            }

            status = new TargetKeywordImportStatus { FileName = input.FileName, StartedAt = DateTimeOffset.Now, IsRunning = true };
            cancellation = new CancellationTokenSource();
            _status = status;
            _cancellation = cancellation;
        }

        AddStep(status, localizationService.Translate(() => Import.ImportStep1ReadingFileAndValidatingFormat));
        TargetKeywordImportParseResult parsed;
        try
        {
            parsed = await parser.ParseAsync(input.FileStream, cancellation.Token);
        }
        catch (Exception ex)
        {
            parsed = new TargetKeywordImportParseResult { ErrorMessage = ex.Message };
        }

        if (!parsed.IsValid)
        {
            Fail(status, string.Format(localizationService.Translate(() => Import.ImportFailed), parsed.ErrorMessage));
            return new StartTargetKeywordImportResponse { IsSuccess = false, Message = status.ErrorMessage, Data = status };
        }

        status.TotalRows = parsed.Rows.Count + parsed.InvalidRowsSkipped;
        status.ProcessedRows = parsed.InvalidRowsSkipped;
        status.Summary.SkippedRows = parsed.InvalidRowsSkipped;
        status.Summary.SkippedRowDetails.AddRange(parsed.SkippedRows);
        AddStep(status, string.Format(localizationService.Translate(() => Import.FileIsValidAndReadable), parsed.Rows.Count));

        _ = Task.Run(() => RunAsync(status, parsed.Rows, input.RemoveExistingKeywordsForPagesInFile, cancellation.Token));

        return new StartTargetKeywordImportResponse { Data = status };
    }

    public GetTargetKeywordImportStatusResponse GetStatus() => new() { Data = _status };

    public Task<CancelTargetKeywordImportResponse> CancelAsync()
    {
        lock (_lock)
        {
            if (!_status.IsRunning || _cancellation is null)
            {
                return Task.FromResult(Failed<CancelTargetKeywordImportResponse>(localizationService.Translate(() => Import.NoKeywordImportIsRunning)));
            }

            _cancellation.Cancel();
            AddStep(_status, localizationService.Translate(() => Import.KeywordImportCancellationRequested));
            return Task.FromResult(new CancelTargetKeywordImportResponse { Data = _status });
        }
    }

    private async Task RunAsync(TargetKeywordImportStatus status, List<TargetKeywordImportRow> rows, bool removeExisting, CancellationToken cancellationToken)
    {
        try
        {
            using var scope = scopeFactory.CreateScope();
            var services = scope.ServiceProvider;
            var urlResolver = services.GetRequiredService<UrlResolver>();
            var targetKeywordService = services.GetRequiredService<ITargetKeywordService>();
            var targetKeywordRepository = services.GetRequiredService<ITargetKeywordRepository>();
            var auditPages = new AuditPageLookup(services.GetRequiredService<IAuditPageRepository>());

            AddStep(status, localizationService.Translate(() => Import.ImportStep2RemoveDuplicateKeywords));
            foreach (var row in rows)
            {
                var duplicates = row.Keywords.GroupBy(x => x, StringComparer.OrdinalIgnoreCase).Where(x => x.Count() > 1).Select(x => x.Key).ToList();
                if (duplicates.Count > 0)
                {
                    row.Keywords = row.Keywords.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                    AddStep(status, string.Format(localizationService.Translate(() => Import.DuplicateKeywordsWereFoundAndKeptOnce), row.RowNumber, string.Join(", ", duplicates)));
                }
            }

            AddStep(status, localizationService.Translate(() => Import.ImportStep3ImportingTargetKeywordsRowByRow));
            for (var i = 0; i < rows.Count; i++)
            {
                var row = rows[i];
                if (cancellationToken.IsCancellationRequested)
                {
                    status.IsCancelled = true;
                    AddStep(status, localizationService.Translate(() => Import.KeywordImportCancelled));
                    return;
                }

                status.ProcessingContent = row;
                status.CurrentStep = string.Format(localizationService.Translate(() => Import.ImportingRow), row.RowNumber, i + 1, rows.Count);
                await ImportRowAsync(status, row, removeExisting, urlResolver, targetKeywordService, targetKeywordRepository, auditPages, cancellationToken);
                status.ProcessedRows++;
            }

            status.IsCompleted = true;
            AddStep(status, localizationService.Translate(() => Import.FinishedImportingTargetKeywords));
        }
        catch (Exception ex)
        {
            Fail(status, string.Format(localizationService.Translate(() => Import.ImportFailed), ex.Message));
        }
        finally
        {
            status.ProcessingContent = null;
            status.IsRunning = false;
            status.EndedAt ??= DateTimeOffset.Now;
        }
    }

    private async Task ImportRowAsync(TargetKeywordImportStatus status, TargetKeywordImportRow row, bool removeExisting, UrlResolver urlResolver,
        ITargetKeywordService targetKeywordService, ITargetKeywordRepository targetKeywordRepository, AuditPageLookup auditPages, CancellationToken cancellationToken)
    {
        var content = Uri.TryCreate(row.Url.Trim(), UriKind.RelativeOrAbsolute, out _) ? urlResolver.Route(new UrlBuilder(row.Url.Trim())) : null;
        var language = (content as ILocalizable)?.Language?.Name;
        if (content is null || string.IsNullOrEmpty(language))
        {
            SkipRow(status, row, localizationService.Translate(() => Import.UrlDoesNotExist));
            return;
        }

        var contentLink = content.ContentLink.ToReferenceWithoutVersion();
        if (removeExisting)
        {
            var auditPage = await auditPages.GetOrCreateAuditPageAsync(contentLink, language, cancellationToken);
            status.Summary.RemovedKeywords += await targetKeywordRepository.DeleteManyAsync(auditPage.Id, cancellationToken);
        }

        foreach (var keyword in row.Keywords)
        {
            var response = await targetKeywordService.CreateAsync(new CreateTargetKeywordInput
            {
                ContentLink = contentLink.ToString(),
                Language = language,
                Keyword = keyword,
                Priority = row.Priority
            }, cancellationToken);

            if (response.IsSuccess)
            {
                status.Summary.CreatedKeywords++;
            }
            else
            {
                status.Summary.SkippedKeywords++;
                AddStep(status, $"Row {row.RowNumber}: {keyword}: {response.Message}");
            }
        }

        status.Summary.ImportedRows++;
    }

    private static void SkipRow(TargetKeywordImportStatus status, TargetKeywordImportRow row, string reason)
    {
        status.Summary.SkippedRows++;
        status.Summary.SkippedRowDetails.Add(new ImportSkippedRow { RowNumber = row.RowNumber, Url = row.Url, Reason = reason });
    }

    private static void AddStep(TargetKeywordImportStatus status, string step)
    {
        lock (status)
        {
            status.CurrentStep = step;
            status.Steps.Add(step);
        }
    }

    private static void Fail(TargetKeywordImportStatus status, string message)
    {
        status.IsFailed = true;
        status.IsRunning = false;
        status.ErrorMessage = message;
        status.EndedAt = DateTimeOffset.Now;
        AddStep(status, message);
    }

    private static TResponse Failed<TResponse>(string message) where TResponse : Models.Responses.ResultDataResponse<TargetKeywordImportStatus>, new()
        => new() { IsSuccess = false, Message = message, Data = _status };

    /// <summary>
    /// KeywordServiceBase's audit page lookup, for removing a page's keywords before the import.
    /// </summary>
    private sealed class AuditPageLookup(IAuditPageRepository auditPageRepository) : KeywordServiceBase(auditPageRepository);
}
