-- Undoes: Version 10: the Google Ads account of a site mapping.
-- Runs in the migrator's transaction; batches are separated by GO lines.

ALTER TABLE [dbo].[tblDorvatixAiToolsSiteMapping] DROP COLUMN [GoogleAdsCurrencyCode];
GO
ALTER TABLE [dbo].[tblDorvatixAiToolsSiteMapping] DROP COLUMN [GoogleAdsEmail];
GO
ALTER TABLE [dbo].[tblDorvatixAiToolsSiteMapping] DROP COLUMN [GoogleAdsCmsUserId];
GO
ALTER TABLE [dbo].[tblDorvatixAiToolsSiteMapping] DROP COLUMN [GoogleAdsLoginCustomerName];
GO
ALTER TABLE [dbo].[tblDorvatixAiToolsSiteMapping] DROP COLUMN [GoogleAdsLoginCustomerId];
GO
ALTER TABLE [dbo].[tblDorvatixAiToolsSiteMapping] DROP COLUMN [GoogleAdsCustomerIsManager];
GO
ALTER TABLE [dbo].[tblDorvatixAiToolsSiteMapping] DROP COLUMN [GoogleAdsCustomerName];
GO
ALTER TABLE [dbo].[tblDorvatixAiToolsSiteMapping] DROP COLUMN [GoogleAdsCustomerId];
GO
