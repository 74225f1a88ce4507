-- Version 1: the content issue scanner tables (site profiles, content issues, issue pages and their mappings), the text generation log and property settings.
-- Runs in the migrator's transaction; batches are separated by GO lines.

CREATE TABLE [dbo].[tblDorvatixAiToolsSiteProfile]
(
    [Id] uniqueidentifier NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsSiteProfile_Id] DEFAULT (NEWSEQUENTIALID()),
    [SiteDefinitionId] uniqueidentifier NOT NULL,
    [Language] nvarchar(50) NOT NULL,
    [IsMainLanguage] bit NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsSiteProfile_IsMainLanguage] DEFAULT (0),
    [LastScanned] datetimeoffset NULL,
    [TotalItems] int NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsSiteProfile_TotalItems] DEFAULT (0),
    [TotalIssuePages] int NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsSiteProfile_TotalIssuePages] DEFAULT (0),
    CONSTRAINT [PK_tblDorvatixAiToolsSiteProfile] PRIMARY KEY CLUSTERED ([Id])
);
GO
CREATE NONCLUSTERED INDEX [IX_tblDorvatixAiToolsSiteProfile_SiteDefinitionId_Language] ON [dbo].[tblDorvatixAiToolsSiteProfile] ([SiteDefinitionId], [Language]);
GO
CREATE TABLE [dbo].[tblDorvatixAiToolsContentIssue]
(
    [Id] uniqueidentifier NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsContentIssue_Id] DEFAULT (NEWSEQUENTIALID()),
    [SourceContent] nvarchar(max) NULL,
    [OwnerContentId] int NOT NULL,
    [ContentTypeGuid] uniqueidentifier NOT NULL,
    [TargetPropertyName] nvarchar(255) NULL,
    [SourcePropertyName] nvarchar(1000) NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsContentIssue_SourcePropertyName] DEFAULT (N''),
    [SuggestedText] nvarchar(max) NULL,
    [GenerationType] int NULL,
    [TranslatedFromLanguage] nvarchar(50) NULL,
    [TranslatedFromText] nvarchar(max) NULL,
    [Status] int NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsContentIssue_Status] DEFAULT (0),
    [OwnerContentLanguage] nvarchar(50) NOT NULL,
    [MainLanguage] nvarchar(50) NOT NULL,
    [SiteProfileId] uniqueidentifier NOT NULL,
    CONSTRAINT [PK_tblDorvatixAiToolsContentIssue] PRIMARY KEY CLUSTERED ([Id])
);
GO
CREATE NONCLUSTERED INDEX [IX_tblDorvatixAiToolsContentIssue_SiteProfileId] ON [dbo].[tblDorvatixAiToolsContentIssue] ([SiteProfileId]);
GO
CREATE NONCLUSTERED INDEX [IX_tblDorvatixAiToolsContentIssue_OwnerContentId_OwnerContentLanguage] ON [dbo].[tblDorvatixAiToolsContentIssue] ([OwnerContentId], [OwnerContentLanguage]);
GO
CREATE TABLE [dbo].[tblDorvatixAiToolsIssuePage]
(
    [Id] uniqueidentifier NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsIssuePage_Id] DEFAULT (NEWSEQUENTIALID()),
    [ContentReferenceId] int NOT NULL,
    [Language] nvarchar(50) NOT NULL,
    [PageName] nvarchar(255) NOT NULL,
    [SiteProfileId] uniqueidentifier NOT NULL,
    CONSTRAINT [PK_tblDorvatixAiToolsIssuePage] PRIMARY KEY CLUSTERED ([Id])
);
GO
CREATE NONCLUSTERED INDEX [IX_tblDorvatixAiToolsIssuePage_SiteProfileId_ContentReferenceId] ON [dbo].[tblDorvatixAiToolsIssuePage] ([SiteProfileId], [ContentReferenceId]);
GO
CREATE TABLE [dbo].[tblDorvatixAiToolsIssuePageContentIssue]
(
    [Id] uniqueidentifier NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsIssuePageContentIssue_Id] DEFAULT (NEWSEQUENTIALID()),
    [ContentIssueId] uniqueidentifier NOT NULL,
    [IssuePageId] uniqueidentifier NOT NULL,
    [IsResolved] bit NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsIssuePageContentIssue_IsResolved] DEFAULT (0),
    CONSTRAINT [PK_tblDorvatixAiToolsIssuePageContentIssue] PRIMARY KEY CLUSTERED ([Id])
);
GO
CREATE NONCLUSTERED INDEX [IX_tblDorvatixAiToolsIssuePageContentIssue_IssuePageId] ON [dbo].[tblDorvatixAiToolsIssuePageContentIssue] ([IssuePageId]);
GO
CREATE NONCLUSTERED INDEX [IX_tblDorvatixAiToolsIssuePageContentIssue_ContentIssueId] ON [dbo].[tblDorvatixAiToolsIssuePageContentIssue] ([ContentIssueId]);
GO
CREATE TABLE [dbo].[tblDorvatixAiToolsTextGenerationLog]
(
    [Id] uniqueidentifier NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsTextGenerationLog_Id] DEFAULT (NEWSEQUENTIALID()),
    [TotalItems] int NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsTextGenerationLog_TotalItems] DEFAULT (0),
    [TotalUnprocessed] int NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsTextGenerationLog_TotalUnprocessed] DEFAULT (0),
    [TotalFailed] int NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsTextGenerationLog_TotalFailed] DEFAULT (0),
    [TotalSucceeded] int NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsTextGenerationLog_TotalSucceeded] DEFAULT (0),
    [Text] nvarchar(max) NULL,
    [Started] datetimeoffset NOT NULL,
    [Duration] bigint NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsTextGenerationLog_Duration] DEFAULT (0),
    [Status] int NULL,
    [LogType] int NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsTextGenerationLog_LogType] DEFAULT (0),
    [SiteProfileId] uniqueidentifier NOT NULL,
    CONSTRAINT [PK_tblDorvatixAiToolsTextGenerationLog] PRIMARY KEY CLUSTERED ([Id])
);
GO
CREATE NONCLUSTERED INDEX [IX_tblDorvatixAiToolsTextGenerationLog_SiteProfileId_Started] ON [dbo].[tblDorvatixAiToolsTextGenerationLog] ([SiteProfileId], [Started]);
GO
CREATE TABLE [dbo].[tblDorvatixAiToolsPropertySetting]
(
    [Id] uniqueidentifier NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsPropertySetting_Id] DEFAULT (NEWSEQUENTIALID()),
    [ContentTypeGuid] uniqueidentifier NOT NULL,
    [TargetPropertyName] nvarchar(255) NULL,
    [SourcePropertyName] nvarchar(1000) NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsPropertySetting_SourcePropertyName] DEFAULT (N''),
    CONSTRAINT [PK_tblDorvatixAiToolsPropertySetting] PRIMARY KEY CLUSTERED ([Id])
);
GO
CREATE NONCLUSTERED INDEX [IX_tblDorvatixAiToolsPropertySetting_ContentTypeGuid] ON [dbo].[tblDorvatixAiToolsPropertySetting] ([ContentTypeGuid]);
GO
