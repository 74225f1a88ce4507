/*
 * Data-access contract for text generation logs. Besides the shared repository members, it
 * projects logs filtered by an optional site and by profile categories, projects the latest
 * assessment log errors, and truncates logs.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

internal interface ITextGenerationLogRepository : IRepository<TextGenerationLog>
{
    Task<List<TextGenerationLogProjected>> ProjectManyTextGenerationLogsAsync(
        Guid? siteDefinitionId,
        SiteProfileCategory[] categories);

    Task<List<AssessmentLogErrorProjected>> ProjectLatestAssessmentLogErrorsAsync(CancellationToken cancellationToken = default);

    Task TruncateLogsAsync(CancellationToken cancellationToken = default);
}
