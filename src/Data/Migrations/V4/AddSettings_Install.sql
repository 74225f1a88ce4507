-- Version 4: the key/value settings table.
-- Runs in the migrator's transaction; batches are separated by GO lines.

CREATE TABLE [dbo].[tblDorvatixAiToolsSettings]
(
    [Id] uniqueidentifier NOT NULL CONSTRAINT [DF_tblDorvatixAiToolsSettings_Id] DEFAULT (NEWSEQUENTIALID()),
    [Key] nvarchar(255) NOT NULL,
    [Boolean] bit NULL,
    [Integer] int NULL,
    [Decimal] decimal(18, 6) NULL,
    [String] nvarchar(max) NULL,
    CONSTRAINT [PK_tblDorvatixAiToolsSettings] PRIMARY KEY CLUSTERED ([Id])
);
GO
CREATE UNIQUE NONCLUSTERED INDEX [UX_tblDorvatixAiToolsSettings_Key] ON [dbo].[tblDorvatixAiToolsSettings] ([Key]);
GO
