-- Undoes: Version 8 (Google Search Console and Google Analytics data).
-- Runs in the migrator's transaction; batches are separated by GO lines.

DROP PROCEDURE [dbo].[spDorvatixAiToolsSyncKeywords];
GO
DROP PROCEDURE [dbo].[spDorvatixAiToolsSyncGscPages];
GO
DROP TYPE [dbo].[SiteKeywordListType];
GO
DROP TYPE [dbo].[SiteUrlListType];
GO
DROP TABLE [dbo].[tblDorvatixAiToolsSyncCheckpoint];
GO
DROP TABLE [dbo].[tblDorvatixAiToolsGaPageViewsPeriodic];
GO
DROP TABLE [dbo].[tblDorvatixAiToolsGaPageViews];
GO
DROP TABLE [dbo].[tblDorvatixAiToolsGscPageKeywordPeriodic];
GO
DROP TABLE [dbo].[tblDorvatixAiToolsGscPageKeyword];
GO
DROP TABLE [dbo].[tblDorvatixAiToolsGscKeyword];
GO
DROP TABLE [dbo].[tblDorvatixAiToolsGscPage];
GO
DROP TABLE [dbo].[tblDorvatixAiToolsSiteMapping];
GO
