-- Schema of the "money" database of ClsDatabase (SQL Server T-SQL).

CREATE TABLE [money_withdraw] (
    [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [order_id] nvarchar(50) NOT NULL,
    [order_type] nvarchar(10) NULL,
    [user_id] nvarchar(50) NULL,
    [order_money] decimal(18,2) NULL,
    [user_money] decimal(18,2) NULL,
    [money_from] nvarchar(50) NULL,
    [order_bz] ntext NULL,
    [bet_order_id] nvarchar(50) NULL,
    [status] nvarchar(10) NULL,
    [bank_name] nvarchar(100) NULL,
    [bank_user] nvarchar(100) NULL,
    [bank_number] nvarchar(50) NULL,
    [is_xuxian] nvarchar(10) NULL,
    [bank_ceng] nvarchar(50) NULL
)
GO

CREATE TABLE [poker_bet_record] (
    [account] nvarchar(50) NULL,
    [startTime] datetime NULL,
    [kindId] int NULL
)
GO

CREATE TABLE [poker_kind] (
    [KindID] int NOT NULL PRIMARY KEY,
    [kindname] nvarchar(100) NULL
)
GO

CREATE TABLE [system_log] (
    [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [user_id] nvarchar(50) NULL,
    [log_type] nvarchar(50) NULL,
    [detail] nvarchar(max) NULL,
    [ip] nvarchar(50) NULL,
    [add_time] datetime NOT NULL DEFAULT (GETDATE()),
    [address] nvarchar(200) NULL
)
GO

DECLARE @sql nvarchar(max)
SET @sql = N'CREATE TABLE [money_order_' + CONVERT(varchar(6), GETDATE(), 112) + N'] ( [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY, [order_id] nvarchar(50) NULL, [order_type] nvarchar(10) NULL, [status] nvarchar(10) NULL, [user_id] nvarchar(50) NULL, [order_money] decimal(18,2) NOT NULL DEFAULT (0), [user_money] decimal(18,2) NULL, [money_from] nvarchar(50) NULL, [date_time] datetime NULL DEFAULT (GETDATE()) )'
EXEC(@sql)
GO
