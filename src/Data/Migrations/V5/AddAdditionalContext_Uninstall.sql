-- Undoes: Version 5: the additional contexts given to the AI.
-- Runs in the migrator's transaction; batches are separated by GO lines.

DROP TABLE [dbo].[tblDorvatixAiToolsAdditionalContexts];
GO
