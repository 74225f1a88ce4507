-- Version 9: indexes for the keyword, period and date reads of the Search Console and Analytics tables.
-- Runs in the migrator's transaction; batches are separated by GO lines.

CREATE NONCLUSTERED INDEX [IX_tblDorvatixAiToolsGscPageKeyword_GscKeywordId_Date] ON [dbo].[tblDorvatixAiToolsGscPageKeyword] ([GscKeywordId], [Date]) INCLUDE ([GscPageId], [Clicks], [Impressions], [Position]);
GO
CREATE NONCLUSTERED INDEX [IX_tblDorvatixAiToolsGscPageKeyword_Date] ON [dbo].[tblDorvatixAiToolsGscPageKeyword] ([Date]) INCLUDE ([GscPageId], [GscKeywordId], [Clicks], [Impressions], [Position]);
GO
CREATE NONCLUSTERED INDEX [IX_tblDorvatixAiToolsGscPageKeywordPeriodic_GscKeywordId_PeriodType_StartDate] ON [dbo].[tblDorvatixAiToolsGscPageKeywordPeriodic] ([GscKeywordId], [PeriodType], [StartDate]) INCLUDE ([GscPageId], [EndDate], [Clicks], [Impressions], [Position]);
GO
CREATE NONCLUSTERED INDEX [IX_tblDorvatixAiToolsGscPageKeywordPeriodic_PeriodType_StartDate_EndDate] ON [dbo].[tblDorvatixAiToolsGscPageKeywordPeriodic] ([PeriodType], [StartDate], [EndDate]) INCLUDE ([GscPageId], [GscKeywordId], [Clicks], [Impressions], [Position]);
GO
CREATE NONCLUSTERED INDEX [IX_tblDorvatixAiToolsGaPageViewsPeriodic_PeriodType_StartDate_EndDate] ON [dbo].[tblDorvatixAiToolsGaPageViewsPeriodic] ([PeriodType], [StartDate], [EndDate]) INCLUDE ([GscPageId], [Views]);
GO
