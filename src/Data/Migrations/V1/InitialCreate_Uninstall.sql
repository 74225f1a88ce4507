-- Undoes: Version 1: the content issue scanner tables (site profiles, content issues, issue pages and their mappings), the text generation log and property settings.
-- Runs in the migrator's transaction; batches are separated by GO lines.

DROP TABLE [dbo].[tblDorvatixAiToolsPropertySetting];
GO
DROP TABLE [dbo].[tblDorvatixAiToolsTextGenerationLog];
GO
DROP TABLE [dbo].[tblDorvatixAiToolsIssuePageContentIssue];
GO
DROP TABLE [dbo].[tblDorvatixAiToolsIssuePage];
GO
DROP TABLE [dbo].[tblDorvatixAiToolsContentIssue];
GO
DROP TABLE [dbo].[tblDorvatixAiToolsSiteProfile];
GO
