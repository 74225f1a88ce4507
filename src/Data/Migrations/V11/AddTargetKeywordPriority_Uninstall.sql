-- Undoes: Version 11: the priority of a target keyword (0 primary, 1 secondary).
-- Runs in the migrator's transaction; batches are separated by GO lines.

ALTER TABLE [dbo].[tblDorvatixAiTargetKeyword] DROP CONSTRAINT [DF_tblDorvatixAiTargetKeyword_Priority];
GO
ALTER TABLE [dbo].[tblDorvatixAiTargetKeyword] DROP COLUMN [Priority];
GO
