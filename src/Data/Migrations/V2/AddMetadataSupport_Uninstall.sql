-- Undoes: Version 2: metadata issues: the site profile category, the issue type, the source property combination and the validation message of a content issue.
-- Runs in the migrator's transaction; batches are separated by GO lines.

ALTER TABLE [dbo].[tblDorvatixAiToolsContentIssue] DROP CONSTRAINT [DF_tblDorvatixAiToolsContentIssue_SourcePropertyCombinationType];
GO
ALTER TABLE [dbo].[tblDorvatixAiToolsContentIssue] DROP COLUMN [SourcePropertyCombinationType];
GO
ALTER TABLE [dbo].[tblDorvatixAiToolsContentIssue] DROP CONSTRAINT [DF_tblDorvatixAiToolsContentIssue_ContentIssueType];
GO
ALTER TABLE [dbo].[tblDorvatixAiToolsContentIssue] DROP COLUMN [ContentIssueType];
GO
ALTER TABLE [dbo].[tblDorvatixAiToolsContentIssue] DROP COLUMN [MessageSeverity];
GO
ALTER TABLE [dbo].[tblDorvatixAiToolsContentIssue] DROP COLUMN [Message];
GO
ALTER TABLE [dbo].[tblDorvatixAiToolsSiteProfile] DROP CONSTRAINT [DF_tblDorvatixAiToolsSiteProfile_Category];
GO
ALTER TABLE [dbo].[tblDorvatixAiToolsSiteProfile] DROP COLUMN [Category];
GO
