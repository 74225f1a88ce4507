-- Version 6: the content a content issue targets when it differs from its owner.
-- Runs in the migrator's transaction; batches are separated by GO lines.

ALTER TABLE [dbo].[tblDorvatixAiToolsContentIssue] ADD
    [TargetContentId] int NULL;
GO
