-- Undoes: Version 12: the site assessment scanner: check results per site profile and page, and the scan times and score history of each page.
-- Runs in the migrator's transaction; batches are separated by GO lines.

DROP TABLE [dbo].[tblDorvatixAiToolsIssuePageAssessment];
GO
DROP TABLE [dbo].[tblDorvatixAiToolsAssessmentCheckResult];
GO
