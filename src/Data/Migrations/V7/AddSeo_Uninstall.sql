-- Undoes: Version 7: SEO audits: audited pages and their versions, target keywords and their versions, generated keywords.
-- Runs in the migrator's transaction; batches are separated by GO lines.

DROP TABLE [dbo].[tblDorvatixAiGeneratedKeyword];
GO
DROP TABLE [dbo].[tblDorvatixAiTargetKeywordVersion];
GO
DROP TABLE [dbo].[tblDorvatixAiTargetKeyword];
GO
DROP TABLE [dbo].[tblDorvatixAiAuditPageVersion];
GO
DROP TABLE [dbo].[tblDorvatixAiAuditPage];
GO
