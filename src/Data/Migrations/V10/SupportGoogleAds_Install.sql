-- Version 10: the Google Ads account of a site mapping.
-- Runs in the migrator's transaction; batches are separated by GO lines.

ALTER TABLE [dbo].[tblDorvatixAiToolsSiteMapping] ADD
    [GoogleAdsCustomerId] nvarchar(255) NULL;
GO
ALTER TABLE [dbo].[tblDorvatixAiToolsSiteMapping] ADD
    [GoogleAdsCustomerName] nvarchar(255) NULL;
GO
ALTER TABLE [dbo].[tblDorvatixAiToolsSiteMapping] ADD
    [GoogleAdsCustomerIsManager] bit NULL;
GO
ALTER TABLE [dbo].[tblDorvatixAiToolsSiteMapping] ADD
    [GoogleAdsLoginCustomerId] nvarchar(255) NULL;
GO
ALTER TABLE [dbo].[tblDorvatixAiToolsSiteMapping] ADD
    [GoogleAdsLoginCustomerName] nvarchar(255) NULL;
GO
ALTER TABLE [dbo].[tblDorvatixAiToolsSiteMapping] ADD
    [GoogleAdsCmsUserId] nvarchar(255) NULL;
GO
ALTER TABLE [dbo].[tblDorvatixAiToolsSiteMapping] ADD
    [GoogleAdsEmail] nvarchar(255) NULL;
GO
ALTER TABLE [dbo].[tblDorvatixAiToolsSiteMapping] ADD
    [GoogleAdsCurrencyCode] nvarchar(10) NULL;
GO
