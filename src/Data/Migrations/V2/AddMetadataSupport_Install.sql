-- Version 2: metadata issues: the site profile category, the issue type, the source property combination and the validation message of a content issue.
-- Runs in the migrator's transaction; batches are separated by GO lines.

ALTER TABLE [dbo].[tblDorvatixAiToolsSiteProfile] ADD
    [Category] int NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsSiteProfile_Category] DEFAULT (0);
GO
ALTER TABLE [dbo].[tblDorvatixAiToolsContentIssue] ADD
    [Message] nvarchar(max) NULL;
GO
ALTER TABLE [dbo].[tblDorvatixAiToolsContentIssue] ADD
    [MessageSeverity] int NULL;
GO
ALTER TABLE [dbo].[tblDorvatixAiToolsContentIssue] ADD
    [ContentIssueType] int NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsContentIssue_ContentIssueType] DEFAULT (0);
GO
ALTER TABLE [dbo].[tblDorvatixAiToolsContentIssue] ADD
    [SourcePropertyCombinationType] int NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsContentIssue_SourcePropertyCombinationType] DEFAULT (0);
GO
