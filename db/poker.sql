-- Schema of the "poker" database of ClsDatabase (SQL Server T-SQL).

CREATE TABLE [poker_bet_record] (
    [account] nvarchar(50) NULL,
    [startTime] datetime NULL,
    [kindId] int NULL
)
GO
