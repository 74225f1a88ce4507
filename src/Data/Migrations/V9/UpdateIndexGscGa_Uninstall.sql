-- Undoes: Version 9 (Search Console and Analytics indexes).
-- Runs in the migrator's transaction; batches are separated by GO lines.

DROP INDEX [IX_tblDorvatixAiToolsGaPageViewsPeriodic_PeriodType_StartDate_EndDate] ON [dbo].[tblDorvatixAiToolsGaPageViewsPeriodic];
GO
DROP INDEX [IX_tblDorvatixAiToolsGscPageKeywordPeriodic_PeriodType_StartDate_EndDate] ON [dbo].[tblDorvatixAiToolsGscPageKeywordPeriodic];
GO
DROP INDEX [IX_tblDorvatixAiToolsGscPageKeywordPeriodic_GscKeywordId_PeriodType_StartDate] ON [dbo].[tblDorvatixAiToolsGscPageKeywordPeriodic];
GO
DROP INDEX [IX_tblDorvatixAiToolsGscPageKeyword_Date] ON [dbo].[tblDorvatixAiToolsGscPageKeyword];
GO
DROP INDEX [IX_tblDorvatixAiToolsGscPageKeyword_GscKeywordId_Date] ON [dbo].[tblDorvatixAiToolsGscPageKeyword];
GO
