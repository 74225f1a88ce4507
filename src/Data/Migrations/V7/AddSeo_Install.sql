-- Version 7: SEO audits: audited pages and their versions, target keywords and their versions, generated keywords.
-- Runs in the migrator's transaction; batches are separated by GO lines.

CREATE TABLE [dbo].[tblDorvatixAiAuditPage]
(
    [Id] uniqueidentifier NOT NULL CONSTRAINT [DF_tblDorvatixAiAuditPage_Id] DEFAULT (NEWSEQUENTIALID()),
    [PageId] int NOT NULL,
    [Language] nvarchar(50) NULL,
    [ProviderName] nvarchar(255) NULL,
    CONSTRAINT [PK_tblDorvatixAiAuditPage] PRIMARY KEY CLUSTERED ([Id])
);
GO
CREATE NONCLUSTERED INDEX [IX_tblDorvatixAiAuditPage_PageId_Language] ON [dbo].[tblDorvatixAiAuditPage] ([PageId], [Language]);
GO
CREATE TABLE [dbo].[tblDorvatixAiAuditPageVersion]
(
    [Id] uniqueidentifier NOT NULL CONSTRAINT [DF_tblDorvatixAiAuditPageVersion_Id] DEFAULT (NEWSEQUENTIALID()),
    [AuditPageId] uniqueidentifier NOT NULL,
    [VersionId] int NOT NULL,
    [SeoScore] int NULL,
    [AccessibilityScore] int NULL,
    [QualityAssuranceScore] int NULL,
    CONSTRAINT [PK_tblDorvatixAiAuditPageVersion] PRIMARY KEY CLUSTERED ([Id])
);
GO
CREATE NONCLUSTERED INDEX [IX_tblDorvatixAiAuditPageVersion_AuditPageId_VersionId] ON [dbo].[tblDorvatixAiAuditPageVersion] ([AuditPageId], [VersionId]);
GO
CREATE TABLE [dbo].[tblDorvatixAiTargetKeyword]
(
    [Id] uniqueidentifier NOT NULL CONSTRAINT [DF_tblDorvatixAiTargetKeyword_Id] DEFAULT (NEWSEQUENTIALID()),
    [AuditPageId] uniqueidentifier NOT NULL,
    [Keyword] nvarchar(450) NOT NULL,
    [SortOrder] int NOT NULL CONSTRAINT [DF_tblDorvatixAiTargetKeyword_SortOrder] DEFAULT (0),
    CONSTRAINT [PK_tblDorvatixAiTargetKeyword] PRIMARY KEY CLUSTERED ([Id])
);
GO
CREATE NONCLUSTERED INDEX [IX_tblDorvatixAiTargetKeyword_AuditPageId] ON [dbo].[tblDorvatixAiTargetKeyword] ([AuditPageId]);
GO
CREATE TABLE [dbo].[tblDorvatixAiTargetKeywordVersion]
(
    [Id] uniqueidentifier NOT NULL CONSTRAINT [DF_tblDorvatixAiTargetKeywordVersion_Id] DEFAULT (NEWSEQUENTIALID()),
    [TargetKeywordId] uniqueidentifier NOT NULL,
    [VersionId] int NOT NULL,
    [Score] int NULL,
    CONSTRAINT [PK_tblDorvatixAiTargetKeywordVersion] PRIMARY KEY CLUSTERED ([Id])
);
GO
CREATE NONCLUSTERED INDEX [IX_tblDorvatixAiTargetKeywordVersion_TargetKeywordId_VersionId] ON [dbo].[tblDorvatixAiTargetKeywordVersion] ([TargetKeywordId], [VersionId]);
GO
CREATE TABLE [dbo].[tblDorvatixAiGeneratedKeyword]
(
    [Id] uniqueidentifier NOT NULL CONSTRAINT [DF_tblDorvatixAiGeneratedKeyword_Id] DEFAULT (NEWSEQUENTIALID()),
    [AuditPageId] uniqueidentifier NOT NULL,
    [Keyword] nvarchar(450) NOT NULL,
    [ActualCount] int NOT NULL CONSTRAINT [DF_tblDorvatixAiGeneratedKeyword_ActualCount] DEFAULT (0),
    [TargetCount] int NOT NULL CONSTRAINT [DF_tblDorvatixAiGeneratedKeyword_TargetCount] DEFAULT (0),
    [KeywordPlacement] int NOT NULL CONSTRAINT [DF_tblDorvatixAiGeneratedKeyword_KeywordPlacement] DEFAULT (0),
    [KeywordRole] int NOT NULL CONSTRAINT [DF_tblDorvatixAiGeneratedKeyword_KeywordRole] DEFAULT (0),
    [SortOrder] int NOT NULL CONSTRAINT [DF_tblDorvatixAiGeneratedKeyword_SortOrder] DEFAULT (0),
    CONSTRAINT [PK_tblDorvatixAiGeneratedKeyword] PRIMARY KEY CLUSTERED ([Id])
);
GO
CREATE NONCLUSTERED INDEX [IX_tblDorvatixAiGeneratedKeyword_AuditPageId] ON [dbo].[tblDorvatixAiGeneratedKeyword] ([AuditPageId]);
GO
