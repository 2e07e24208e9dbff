-- Table and stored procedure that DbWork calls for each read tag (config.ini [DB]).
CREATE TABLE dbo.ReadTags
(
    Sn        NVARCHAR(100) NOT NULL PRIMARY KEY,
    Code      NVARCHAR(100) NOT NULL,
    WrittenAt DATETIME      NOT NULL DEFAULT GETDATE()
);
GO

CREATE PROCEDURE dbo.AddReadTag
    @Sn   NVARCHAR(100),
    @Code NVARCHAR(100)
AS
    IF NOT EXISTS (SELECT 1 FROM dbo.ReadTags WHERE Sn = @Sn)
        INSERT INTO dbo.ReadTags (Sn, Code) VALUES (@Sn, @Code);
GO
