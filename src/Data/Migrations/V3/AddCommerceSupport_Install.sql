-- Version 3: content from other content providers (commerce catalogs): the provider name of content issues and issue pages.
-- Runs in the migrator's transaction; batches are separated by GO lines.

ALTER TABLE [dbo].[tblDorvatixAiToolsContentIssue] ADD
    [ProviderName] nvarchar(255) NULL;
GO
ALTER TABLE [dbo].[tblDorvatixAiToolsIssuePage] ADD
    [ProviderName] nvarchar(255) NULL;
GO
