-- Version 8: Google Search Console and Google Analytics data: site mappings, pages, keywords, daily and periodic metrics, page views and sync checkpoints, with the table types and procedures that sync pages and keywords.
-- Runs in the migrator's transaction; batches are separated by GO lines.

CREATE TABLE [dbo].[tblDorvatixAiToolsSiteMapping]
(
    [Id] uniqueidentifier NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsSiteMapping_Id] DEFAULT (NEWSEQUENTIALID()),
    [SiteDefinitionId] uniqueidentifier NOT NULL,
    [GscCmsUserId] nvarchar(255) NULL,
    [GscUrl] nvarchar(255) NULL,
    [GscEmail] nvarchar(255) NULL,
    [GaCmsUserId] nvarchar(255) NULL,
    [GaEmail] nvarchar(255) NULL,
    [GaUrl] nvarchar(255) NULL,
    [GaAccountId] nvarchar(255) NULL,
    [GaAccountDisplayName] nvarchar(255) NULL,
    [GaPropertyDisplayName] nvarchar(255) NULL,
    [GaPropertyId] nvarchar(255) NULL,
    [GaDataStreamId] nvarchar(255) NULL,
    [GaDataStreamDisplayName] nvarchar(255) NULL,
    [GaCountryId] nvarchar(255) NULL,
    [GaCountry] nvarchar(255) NULL,
    [LastSynced] datetimeoffset NULL,
    CONSTRAINT [PK_tblDorvatixAiToolsSiteMapping] PRIMARY KEY CLUSTERED ([Id])
);
GO
CREATE NONCLUSTERED INDEX [IX_tblDorvatixAiToolsSiteMapping_SiteDefinitionId] ON [dbo].[tblDorvatixAiToolsSiteMapping] ([SiteDefinitionId]);
GO
CREATE TABLE [dbo].[tblDorvatixAiToolsGscPage]
(
    [Id] uniqueidentifier NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsGscPage_Id] DEFAULT (NEWSEQUENTIALID()),
    [SiteMappingId] uniqueidentifier NOT NULL,
    [Url] nvarchar(2048) NOT NULL,
    [UrlHash] varbinary(32) NOT NULL,
    CONSTRAINT [PK_tblDorvatixAiToolsGscPage] PRIMARY KEY CLUSTERED ([Id])
);
GO
CREATE UNIQUE NONCLUSTERED INDEX [UX_tblDorvatixAiToolsGscPage_SiteMappingId_UrlHash] ON [dbo].[tblDorvatixAiToolsGscPage] ([SiteMappingId], [UrlHash]);
GO
CREATE TABLE [dbo].[tblDorvatixAiToolsGscKeyword]
(
    [Id] uniqueidentifier NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsGscKeyword_Id] DEFAULT (NEWSEQUENTIALID()),
    [SiteMappingId] uniqueidentifier NOT NULL,
    [Keyword] nvarchar(2048) NOT NULL,
    [KeywordHash] varbinary(32) NOT NULL,
    CONSTRAINT [PK_tblDorvatixAiToolsGscKeyword] PRIMARY KEY CLUSTERED ([Id])
);
GO
CREATE UNIQUE NONCLUSTERED INDEX [UX_tblDorvatixAiToolsGscKeyword_SiteMappingId_KeywordHash] ON [dbo].[tblDorvatixAiToolsGscKeyword] ([SiteMappingId], [KeywordHash]);
GO
CREATE TABLE [dbo].[tblDorvatixAiToolsGscPageKeyword]
(
    [Id] uniqueidentifier NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsGscPageKeyword_Id] DEFAULT (NEWSEQUENTIALID()),
    [Impressions] int NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsGscPageKeyword_Impressions] DEFAULT (0),
    [Clicks] int NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsGscPageKeyword_Clicks] DEFAULT (0),
    [Position] decimal(18, 6) NULL,
    [Date] datetime2 NOT NULL,
    [GscPageId] uniqueidentifier NOT NULL,
    [GscKeywordId] uniqueidentifier NULL,
    CONSTRAINT [PK_tblDorvatixAiToolsGscPageKeyword] PRIMARY KEY CLUSTERED ([Id])
);
GO
CREATE NONCLUSTERED INDEX [IX_tblDorvatixAiToolsGscPageKeyword_GscPageId_Date] ON [dbo].[tblDorvatixAiToolsGscPageKeyword] ([GscPageId], [Date]);
GO
CREATE TABLE [dbo].[tblDorvatixAiToolsGscPageKeywordPeriodic]
(
    [Id] uniqueidentifier NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsGscPageKeywordPeriodic_Id] DEFAULT (NEWSEQUENTIALID()),
    [Impressions] int NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsGscPageKeywordPeriodic_Impressions] DEFAULT (0),
    [Clicks] int NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsGscPageKeywordPeriodic_Clicks] DEFAULT (0),
    [Position] decimal(18, 6) NULL,
    [StartDate] datetime2 NOT NULL,
    [EndDate] datetime2 NOT NULL,
    [GscPageId] uniqueidentifier NOT NULL,
    [GscKeywordId] uniqueidentifier NULL,
    [PeriodType] int NOT NULL,
    CONSTRAINT [PK_tblDorvatixAiToolsGscPageKeywordPeriodic] PRIMARY KEY CLUSTERED ([Id])
);
GO
CREATE NONCLUSTERED INDEX [IX_tblDorvatixAiToolsGscPageKeywordPeriodic_GscPageId_StartDate] ON [dbo].[tblDorvatixAiToolsGscPageKeywordPeriodic] ([GscPageId], [StartDate]);
GO
CREATE TABLE [dbo].[tblDorvatixAiToolsGaPageViews]
(
    [Id] uniqueidentifier NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsGaPageViews_Id] DEFAULT (NEWSEQUENTIALID()),
    [GscPageId] uniqueidentifier NOT NULL,
    [Date] datetime2 NOT NULL,
    [Views] decimal(18, 2) NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsGaPageViews_Views] DEFAULT (0),
    CONSTRAINT [PK_tblDorvatixAiToolsGaPageViews] PRIMARY KEY CLUSTERED ([Id])
);
GO
CREATE NONCLUSTERED INDEX [IX_tblDorvatixAiToolsGaPageViews_GscPageId_Date] ON [dbo].[tblDorvatixAiToolsGaPageViews] ([GscPageId], [Date]);
GO
CREATE TABLE [dbo].[tblDorvatixAiToolsGaPageViewsPeriodic]
(
    [Id] uniqueidentifier NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsGaPageViewsPeriodic_Id] DEFAULT (NEWSEQUENTIALID()),
    [GscPageId] uniqueidentifier NOT NULL,
    [StartDate] datetime2 NOT NULL,
    [EndDate] datetime2 NOT NULL,
    [Views] decimal(18, 2) NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsGaPageViewsPeriodic_Views] DEFAULT (0),
    [PeriodType] int NOT NULL,
    CONSTRAINT [PK_tblDorvatixAiToolsGaPageViewsPeriodic] PRIMARY KEY CLUSTERED ([Id])
);
GO
CREATE NONCLUSTERED INDEX [IX_tblDorvatixAiToolsGaPageViewsPeriodic_GscPageId_StartDate] ON [dbo].[tblDorvatixAiToolsGaPageViewsPeriodic] ([GscPageId], [StartDate]);
GO
CREATE TABLE [dbo].[tblDorvatixAiToolsSyncCheckpoint]
(
    [Id] uniqueidentifier NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsSyncCheckpoint_Id] DEFAULT (NEWSEQUENTIALID()),
    [SiteMappingId] uniqueidentifier NOT NULL,
    [StartDate] datetime2 NOT NULL,
    [EndDate] datetime2 NOT NULL,
    [PeriodType] int NOT NULL,
    [ServiceType] int NOT NULL,
    CONSTRAINT [PK_tblDorvatixAiToolsSyncCheckpoint] PRIMARY KEY CLUSTERED ([Id])
);
GO
CREATE NONCLUSTERED INDEX [IX_tblDorvatixAiToolsSyncCheckpoint_SiteMappingId_StartDate] ON [dbo].[tblDorvatixAiToolsSyncCheckpoint] ([SiteMappingId], [StartDate]);
GO
CREATE TYPE [dbo].[SiteUrlListType] AS TABLE
(
    [SiteMappingId] uniqueidentifier NOT NULL,
    [Url] nvarchar(2048) NOT NULL,
    [UrlHash] varbinary(32) NOT NULL
);
GO
CREATE TYPE [dbo].[SiteKeywordListType] AS TABLE
(
    [SiteMappingId] uniqueidentifier NOT NULL,
    [Keyword] nvarchar(2048) NOT NULL,
    [KeywordHash] varbinary(32) NOT NULL
);
GO
-- Adds the pages of @Urls that the site mapping lacks, matched on the SHA-256 of the URL.
CREATE PROCEDURE [dbo].[spDorvatixAiToolsSyncGscPages]
    @Urls [dbo].[SiteUrlListType] READONLY
AS
BEGIN
    SET NOCOUNT ON;

    INSERT INTO [dbo].[tblDorvatixAiToolsGscPage] ([SiteMappingId], [Url], [UrlHash])
    SELECT u.[SiteMappingId], MIN(u.[Url]), u.[UrlHash]
    FROM @Urls u
    WHERE NOT EXISTS (
        SELECT 1 FROM [dbo].[tblDorvatixAiToolsGscPage] p
        WHERE p.[SiteMappingId] = u.[SiteMappingId] AND p.[UrlHash] = u.[UrlHash])
    GROUP BY u.[SiteMappingId], u.[UrlHash];
END
GO
-- Adds the keywords of @Keywords that the site mapping lacks, matched on the SHA-256 of the keyword.
CREATE PROCEDURE [dbo].[spDorvatixAiToolsSyncKeywords]
    @Keywords [dbo].[SiteKeywordListType] READONLY
AS
BEGIN
    SET NOCOUNT ON;

    INSERT INTO [dbo].[tblDorvatixAiToolsGscKeyword] ([SiteMappingId], [Keyword], [KeywordHash])
    SELECT k.[SiteMappingId], MIN(k.[Keyword]), k.[KeywordHash]
    FROM @Keywords k
    WHERE NOT EXISTS (
        SELECT 1 FROM [dbo].[tblDorvatixAiToolsGscKeyword] g
        WHERE g.[SiteMappingId] = k.[SiteMappingId] AND g.[KeywordHash] = k.[KeywordHash])
    GROUP BY k.[SiteMappingId], k.[KeywordHash];
END
GO
