-- Version 5: the additional contexts given to the AI.
-- Runs in the migrator's transaction; batches are separated by GO lines.

CREATE TABLE [dbo].[tblDorvatixAiToolsAdditionalContexts]
(
    [Id] uniqueidentifier NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsAdditionalContexts_Id] DEFAULT (NEWSEQUENTIALID()),
    [SortOrder] int NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsAdditionalContexts_SortOrder] DEFAULT (0),
    [IsDisabled] bit NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsAdditionalContexts_IsDisabled] DEFAULT (0),
    [Name] nvarchar(255) NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsAdditionalContexts_Name] DEFAULT (N''),
    [Content] nvarchar(max) NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsAdditionalContexts_Content] DEFAULT (N''),
    [AiInstructions] nvarchar(max) NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsAdditionalContexts_AiInstructions] DEFAULT (N''),
    CONSTRAINT [PK_tblDorvatixAiToolsAdditionalContexts] PRIMARY KEY CLUSTERED ([Id])
);
GO
