-- Undoes: Version 3: content from other content providers (commerce catalogs): the provider name of content issues and issue pages.
-- Runs in the migrator's transaction; batches are separated by GO lines.

ALTER TABLE [dbo].[tblDorvatixAiToolsIssuePage] DROP COLUMN [ProviderName];
GO
ALTER TABLE [dbo].[tblDorvatixAiToolsContentIssue] DROP COLUMN [ProviderName];
GO
