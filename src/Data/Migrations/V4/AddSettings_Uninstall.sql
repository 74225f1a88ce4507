-- Undoes: Version 4: the key/value settings table.
-- Runs in the migrator's transaction; batches are separated by GO lines.

DROP TABLE [dbo].[tblDorvatixAiToolsSettings];
GO
