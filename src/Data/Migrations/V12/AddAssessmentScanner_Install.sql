-- Version 12: the site assessment scanner: check results per site profile and page, and the scan times and score history of each page.
-- Runs in the migrator's transaction; batches are separated by GO lines.

CREATE TABLE [dbo].[tblDorvatixAiToolsAssessmentCheckResult]
(
    [Id] uniqueidentifier NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsAssessmentCheckResult_Id] DEFAULT (NEWSEQUENTIALID()),
    [SiteProfileId] uniqueidentifier NOT NULL,
    [IssuePageId] uniqueidentifier NULL,
    [AssessmentType] int NOT NULL,
    [Category] int NOT NULL,
    [Score] float NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsAssessmentCheckResult_Score] DEFAULT (0),
    [Severity] int NOT NULL,
    [MaxScore] float NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsAssessmentCheckResult_MaxScore] DEFAULT (0),
    [AdditionalData] nvarchar(max) NULL,
    [RuleId] uniqueidentifier NOT NULL,
    [Message] nvarchar(max) NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsAssessmentCheckResult_Message] DEFAULT (N''),
    [IssueCheckerId] uniqueidentifier NULL,
    [Explanations] nvarchar(max) NULL,
    CONSTRAINT [PK_tblDorvatixAiToolsAssessmentCheckResult] PRIMARY KEY CLUSTERED ([Id])
);
GO
CREATE NONCLUSTERED INDEX [IX_tblDorvatixAiToolsAssessmentCheckResult_SiteProfileId_AssessmentType] ON [dbo].[tblDorvatixAiToolsAssessmentCheckResult] ([SiteProfileId], [AssessmentType]);
GO
CREATE NONCLUSTERED INDEX [IX_tblDorvatixAiToolsAssessmentCheckResult_IssuePageId] ON [dbo].[tblDorvatixAiToolsAssessmentCheckResult] ([IssuePageId]);
GO
CREATE TABLE [dbo].[tblDorvatixAiToolsIssuePageAssessment]
(
    [Id] uniqueidentifier NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsIssuePageAssessment_Id] DEFAULT (NEWSEQUENTIALID()),
    [IssuePageId] uniqueidentifier NOT NULL,
    [ScoreHistory] nvarchar(max) NULL,
    [SeoScanned] datetimeoffset NULL,
    [SecurityScanned] datetimeoffset NULL,
    [AccessibilityScanned] datetimeoffset NULL,
    [PerformanceScanned] datetimeoffset NULL,
    [SearchScanned] datetimeoffset NULL,
    CONSTRAINT [PK_tblDorvatixAiToolsIssuePageAssessment] PRIMARY KEY CLUSTERED ([Id])
);
GO
CREATE NONCLUSTERED INDEX [IX_tblDorvatixAiToolsIssuePageAssessment_IssuePageId] ON [dbo].[tblDorvatixAiToolsIssuePageAssessment] ([IssuePageId]);
GO
