-- Schema of the "main" database of ClsDatabase (SQL Server T-SQL).

CREATE TABLE [admin] (
    [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [user_id] nvarchar(50) NOT NULL,
    [user_password] nvarchar(100) NULL,
    [limit] nvarchar(max) NULL,
    [lock] nvarchar(10) NULL,
    [googletoken] nvarchar(100) NULL,
    [bank_ceng] nvarchar(50) NULL
)
GO

CREATE TABLE [bank] (
    [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [bank_no] nvarchar(50) NULL,
    [bank_name] nvarchar(100) NULL,
    [bank_code] nvarchar(50) NULL,
    [bank_number] nvarchar(50) NULL,
    [bank_user] nvarchar(100) NULL,
    [ceng_name] nvarchar(50) NULL,
    [status] nvarchar(10) NULL,
    [support_weipay_mobile] nvarchar(10) NULL,
    [payment_system] nvarchar(50) NULL,
    [pay_url] nvarchar(500) NULL,
    [Mer_code] nvarchar(100) NULL,
    [Mer_key] nvarchar(200) NULL
)
GO

CREATE TABLE [bank_ceng] (
    [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [bank_no] nvarchar(50) NULL,
    [ceng_name] nvarchar(50) NULL,
    [bank_name] nvarchar(100) NULL
)
GO

CREATE TABLE [bank_payment] (
    [payment_system] nvarchar(50) NULL
)
GO

CREATE TABLE [bbin_game_type] (
    [game_type] nvarchar(50) NOT NULL UNIQUE,
    [game_name] nvarchar(100) NULL,
    [game_id] nvarchar(50) NULL
)
GO

CREATE TABLE [game_rule] (
    [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [lottery_code] nvarchar(50) NULL,
    [lottery_name] nvarchar(100) NULL,
    [content] nvarchar(max) NULL
)
GO

CREATE TABLE [jftpay] (
    [bank_id] int NULL,
    [orderid] nvarchar(50) NULL
)
GO

CREATE TABLE [lottery_chase] (
    [order_id] nvarchar(50) NOT NULL,
    [user_id] nvarchar(50) NULL,
    [task_id] nvarchar(50) NULL,
    [expect_number] nvarchar(50) NULL,
    [lottery_type] nvarchar(10) NULL,
    [status] nvarchar(10) NOT NULL DEFAULT (N'否'),
    [bet_money] decimal(18,2) NOT NULL DEFAULT (0),
    [bet_record] nvarchar(max) NULL,
    [bet_content] nvarchar(max) NULL,
    [date_time] datetime NULL DEFAULT (GETDATE())
)
GO

CREATE TABLE [lottery_chase_task] (
    [task_id] nvarchar(50) NOT NULL PRIMARY KEY,
    [task_status] nvarchar(10) NULL,
    [task_time] datetime NULL,
    [lottery_num] int NULL,
    [lottery_type] int NULL,
    [lottery_start_number] nvarchar(50) NULL,
    [lottery_end_number] nvarchar(50) NULL,
    [lottery_play] int NULL,
    [lottery_content] nvarchar(max) NULL,
    [lottery_total] decimal(18,2) NULL,
    [lottery_bet_money] decimal(18,2) NULL,
    [lottery_cancel_money] decimal(18,2) NULL,
    [is_continue] nvarchar(10) NULL,
    [user_id] nvarchar(50) NULL,
    [is_xuxian] nvarchar(10) NULL
)
GO

CREATE TABLE [lottery_games] (
    [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [bet_id] int NULL,
    [bet_subid] int NULL,
    [bet_name] nvarchar(100) NULL,
    [bet_subname] nvarchar(100) NULL,
    [bet_peilv] decimal(18,4) NULL,
    [lottery_pan] nvarchar(10) NULL,
    [games] nvarchar(50) NULL,
    [template_code] nvarchar(50) NULL,
    [return_point_percent] decimal(18,4) NULL,
    [is_lm] nvarchar(10) NULL
)
GO

CREATE TABLE [lottery_games_value] (
    [lottery_type] int NULL,
    [expect_number] nvarchar(50) NULL,
    [open_number] nvarchar(200) NULL,
    [games] nvarchar(50) NULL,
    [games_value] nvarchar(50) NULL,
    [date_time] datetime NULL
)
GO

CREATE TABLE [lottery_info] (
    [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [lottery_type] nvarchar(10) NULL,
    [expect_number] nvarchar(50) NULL,
    [open_number] nvarchar(200) NULL,
    [open_time] datetime NULL,
    [result] nvarchar(max) NULL,
    [detail] nvarchar(max) NULL,
    [resultOther] nvarchar(max) NULL
)
GO

CREATE TABLE [lottery_info_prev] (
    [lottery_type] nvarchar(10) NULL,
    [expect_number] nvarchar(50) NULL,
    [open_number] nvarchar(200) NULL,
    [open_time] datetime NULL
)
GO

CREATE TABLE [lottery_plan] (
    [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [lottery_type] nvarchar(10) NULL,
    [day] int NULL,
    [StartTime] datetime NULL,
    [AnnounceTime] datetime NULL,
    [IssueOrder] int NULL
)
GO

CREATE TABLE [lottery_report] (
    [id] nvarchar(36) NOT NULL PRIMARY KEY,
    [lottery_id] nvarchar(50) NULL,
    [total_bet] decimal(18,2) NULL,
    [total_reward] decimal(18,2) NULL,
    [total_account] decimal(18,2) NULL,
    [date_time] datetime NULL
)
GO

CREATE TABLE [lottery_return_point] (
    [point_type] int NULL,
    [point_mode] int NULL
)
GO

CREATE TABLE [lottery_setting] (
    [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [lottery_type] nvarchar(10) NULL,
    [bet_id] int NULL,
    [bet_name] nvarchar(100) NULL,
    [bet_peilv] decimal(18,4) NULL,
    [bet_peilv_distance] decimal(18,4) NULL,
    [bet_peilv_free] decimal(18,4) NULL,
    [orgin_bonus] decimal(18,4) NULL,
    [begin_bonus] decimal(18,4) NULL,
    [bonus_distance] decimal(18,4) NULL,
    [lottery_pan] nvarchar(10) NULL,
    [bet_bz] nvarchar(100) NULL
)
GO

CREATE TABLE [lottery_setting_sub] (
    [lottery_type] int NULL,
    [bet_id] int NULL,
    [bet_name] nvarchar(100) NULL,
    [bet_name_parent] nvarchar(100) NULL,
    [orgin_bonus] decimal(18,4) NULL,
    [begin_bonus] decimal(18,4) NULL,
    [bonus_distance] decimal(18,4) NULL,
    [is_open] bit NULL
)
GO

CREATE TABLE [lottery_trace_times] (
    [order_id] nvarchar(50) NULL,
    [user_id] nvarchar(50) NULL,
    [date_time] datetime NULL,
    [issueNumber] nvarchar(50) NULL,
    [times] int NULL
)
GO

CREATE TABLE [lottery_type] (
    [lottery_id] int NOT NULL PRIMARY KEY,
    [lottery_code] nvarchar(50) NULL,
    [lottery_name] nvarchar(100) NULL,
    [is_open] nvarchar(10) NULL,
    [order_id] int NULL,
    [template] nvarchar(50) NULL,
    [Hint] nvarchar(200) NULL,
    [SortId] int NULL,
    [IS_StopBet] nvarchar(10) NULL
)
GO

CREATE TABLE [lucky_activity] (
    [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [name] nvarchar(100) NULL,
    [title_image_url] nvarchar(500) NULL,
    [content_image_url] nvarchar(500) NULL,
    [forward_url] nvarchar(500) NULL,
    [is_show] nvarchar(10) NULL
)
GO

CREATE TABLE [lucky_log] (
    [lucky_log_id] nvarchar(50) NOT NULL PRIMARY KEY,
    [lucky_user_id] nvarchar(50) NULL,
    [lucky_setting_no] int NULL,
    [lucky_setting_type] int NULL,
    [lucky_setting_money] decimal(18,2) NULL,
    [lucky_log_content] nvarchar(200) NULL,
    [lucky_log_valid_date] datetime NULL,
    [lucky_log_status] nvarchar(10) NULL,
    [lucky_date] datetime NOT NULL DEFAULT (GETDATE())
)
GO

CREATE TABLE [lucky_random] (
    [lucky_random_id] nvarchar(36) NOT NULL PRIMARY KEY,
    [lucky_setting_type] int NULL,
    [lucky_setting_no] int NULL,
    [lucky_setting_money] decimal(18,2) NULL,
    [lucky_random_status] nvarchar(10) NULL,
    [lucky_random_valid_date] datetime NULL,
    [lucky_random_num] int IDENTITY(1,1) NOT NULL
)
GO

CREATE TABLE [lucky_setting] (
    [lucky_id] nvarchar(50) NOT NULL PRIMARY KEY,
    [lucky_no] int NOT NULL UNIQUE,
    [lucky_type] int NULL,
    [lucky_money] decimal(18,2) NULL,
    [lucky_name] nvarchar(100) NULL,
    [lucky_content] nvarchar(500) NULL,
    [lucky_desc] nvarchar(500) NULL,
    [lucky_num] int NOT NULL,
    [lucky_status] nvarchar(10) NULL
)
GO

CREATE TABLE [message] (
    [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [company_id] int NULL,
    [user_id] nvarchar(50) NOT NULL,
    [message_type] int NULL,
    [message_title] nvarchar(200) NULL,
    [message_content] nvarchar(max) NULL,
    [date_time] datetime NOT NULL DEFAULT (GETDATE())
)
GO

CREATE TABLE [mg_menu] (
    [mg_menu_id] nvarchar(36) NOT NULL PRIMARY KEY,
    [mg_menu_code] nvarchar(50) NULL,
    [mg_menu_name] nvarchar(100) NULL,
    [mg_menu_status] nvarchar(10) NULL,
    [mg_menu_sort] int NULL
)
GO

CREATE TABLE [mg_setting] (
    [mg_id] nvarchar(36) NOT NULL PRIMARY KEY,
    [Item_ID] nvarchar(50) NULL,
    [Item_type] nvarchar(50) NULL,
    [pt_name] nvarchar(100) NULL,
    [pt_url] nvarchar(500) NULL,
    [pt_language] nvarchar(10) NULL,
    [Top_Level] nvarchar(50) NULL,
    [category] nvarchar(50) NULL,
    [Game_Name] nvarchar(200) NULL,
    [is_new] int NULL,
    [is_hot] int NULL,
    [status] int NULL,
    [pt_sort] int NULL,
    [click_count] int NULL,
    [App_ID] nvarchar(50) NULL,
    [Chinese_Game_Name] nvarchar(200) NULL,
    [Button_Image_Name] nvarchar(200) NULL
)
GO

CREATE TABLE [money_receive] (
    [user_id] nvarchar(50) NULL,
    [order_time] datetime NULL,
    [state] nvarchar(10) NULL,
    [bank_name] nvarchar(100) NULL,
    [bank_user] nvarchar(100) NULL,
    [bank_number] nvarchar(50) NULL,
    [order_money] decimal(18,2) NULL,
    [trade_no] nvarchar(100) NULL,
    [trade_from] nvarchar(50) NULL
)
GO

CREATE TABLE [news] (
    [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [news_title] nvarchar(200) NULL,
    [news_content] nvarchar(max) NULL,
    [date_time] datetime NOT NULL,
    [news_type] int NOT NULL,
    [status] nvarchar(10) NULL
)
GO

CREATE TABLE [notebook] (
    [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [user_id] nvarchar(50) NULL,
    [question] nvarchar(max) NULL,
    [answer] nvarchar(max) NULL,
    [status] nvarchar(10) NOT NULL DEFAULT (N'否')
)
GO

CREATE TABLE [pay_yolly] (
    [ID] nvarchar(50) NOT NULL PRIMARY KEY,
    [YOLLYID] nvarchar(50) NULL,
    [YOLLYCODE] nvarchar(50) NULL,
    [YOLLYFLOW] nvarchar(50) NULL,
    [YOLLYTIME] nvarchar(50) NULL,
    [RSPCODE] nvarchar(50) NULL,
    [RSPDESC] nvarchar(200) NULL,
    [RSPFLOWNUMBER] nvarchar(50) NULL,
    [PRETRADECODE] nvarchar(50) NULL,
    [PAYMENTNAME] nvarchar(50) NULL,
    [PAYMENTAMOUNT] nvarchar(50) NULL,
    [PAYPRODUCTTYPECODE] nvarchar(50) NULL,
    [RSPSTATUS] nvarchar(10) NULL,
    [REMARK] nvarchar(500) NULL,
    [PEYMENTDATETIME] nvarchar(50) NULL,
    [REFUNDAMOUNT] nvarchar(50) NULL,
    [REFUNDDATETIME] nvarchar(50) NULL,
    [DATE_TIME] datetime NULL
)
GO

CREATE TABLE [play_domain] (
    [domain] nvarchar(200) NULL,
    [play_form_code] nvarchar(50) NULL
)
GO

CREATE TABLE [play_form] (
    [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [play_form_code] nvarchar(50) NULL,
    [play_form_name] nvarchar(100) NULL,
    [sql_connString] nvarchar(max) NULL,
    [password] nvarchar(100) NULL,
    [pwd] nvarchar(100) NULL
)
GO

CREATE TABLE [poker_report] (
    [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [company_id] int NULL,
    [userId] nvarchar(50) NOT NULL,
    [cellScore] decimal(18,2) NOT NULL DEFAULT (0),
    [allBet] decimal(18,2) NOT NULL DEFAULT (0),
    [profit] decimal(18,2) NOT NULL DEFAULT (0),
    [revenue] decimal(18,2) NOT NULL DEFAULT (0),
    [date_time] datetime NOT NULL
)
GO

CREATE TABLE [promotion] (
    [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [status] nvarchar(10) NULL
)
GO

CREATE TABLE [pt_menu] (
    [pt_menu_id] nvarchar(36) NOT NULL PRIMARY KEY,
    [pt_menu_code] nvarchar(50) NULL,
    [pt_menu_name] nvarchar(100) NULL,
    [pt_menu_status] nvarchar(10) NULL,
    [pt_menu_sort] int NULL
)
GO

CREATE TABLE [pt_setting] (
    [pt_id] nvarchar(36) NOT NULL PRIMARY KEY,
    [pt_code] nvarchar(50) NULL,
    [pt_name] nvarchar(100) NULL,
    [pt_url] nvarchar(500) NULL,
    [pt_language] nvarchar(10) NULL,
    [pt_menu_code] nvarchar(50) NULL,
    [play_code] nvarchar(50) NULL,
    [play_name] nvarchar(100) NULL,
    [is_new] int NULL,
    [is_hot] int NULL,
    [status] int NULL,
    [pt_sort] int NULL,
    [click_count] int NULL
)
GO

CREATE TABLE [register_record] (
    [name] nvarchar(100) NULL,
    [phone] nvarchar(50) NULL,
    [address] nvarchar(200) NULL,
    [qq_num] nvarchar(50) NULL,
    [email] nvarchar(100) NULL,
    [user_id] nvarchar(50) NULL,
    [source] nvarchar(100) NULL
)
GO

CREATE TABLE [report] (
    [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [user_id] nvarchar(50) NOT NULL,
    [date_time] datetime NOT NULL,
    [update_time] datetime NULL DEFAULT (GETDATE()),
    [bet] decimal(18,2) NOT NULL DEFAULT (0),
    [bet_tuandui] decimal(18,2) NOT NULL DEFAULT (0),
    [acount] decimal(18,2) NOT NULL DEFAULT (0),
    [acount_tuandui] decimal(18,2) NOT NULL DEFAULT (0),
    [chongzhi] decimal(18,2) NOT NULL DEFAULT (0),
    [chongzhi_tuandui] decimal(18,2) NOT NULL DEFAULT (0),
    [tixian] decimal(18,2) NOT NULL DEFAULT (0),
    [tixian_tuandui] decimal(18,2) NOT NULL DEFAULT (0),
    [return_point] decimal(18,2) NOT NULL DEFAULT (0),
    [return_point_tuandui] decimal(18,2) NOT NULL DEFAULT (0),
    [return_point_other] decimal(18,2) NOT NULL DEFAULT (0),
    [return_point_other_tuandui] decimal(18,2) NOT NULL DEFAULT (0),
    [caijin] decimal(18,2) NOT NULL DEFAULT (0),
    [caijin_tuandui] decimal(18,2) NOT NULL DEFAULT (0),
    [fenhong_tuandui] decimal(18,2) NOT NULL DEFAULT (0),
    [bet_count] int NULL
)
GO

CREATE TABLE [servicesip] (
    [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ip] nvarchar(50) NULL
)
GO

CREATE TABLE [system_about] (
    [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [code] nvarchar(50) NULL,
    [title] nvarchar(200) NULL,
    [content] nvarchar(max) NULL
)
GO

CREATE TABLE [system_config] (
    [config_type] nvarchar(50) NOT NULL,
    [config_name] nvarchar(100) NOT NULL,
    [config_value] nvarchar(max) NULL
)
GO

CREATE TABLE [system_email] (
    [email_id] nvarchar(36) NOT NULL PRIMARY KEY,
    [email_type] nvarchar(50) NULL,
    [email_host] nvarchar(100) NULL,
    [email_account] nvarchar(100) NULL,
    [email_pwd] nvarchar(100) NULL,
    [is_use] nvarchar(10) NULL
)
GO

CREATE TABLE [system_right] (
    [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [right_code] nvarchar(50) NULL,
    [right_name] nvarchar(100) NULL
)
GO

CREATE TABLE [talk] (
    [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [user_id] nvarchar(50) NULL,
    [from_user] nvarchar(50) NULL,
    [message] nvarchar(max) NULL,
    [date_time] datetime NULL
)
GO

CREATE TABLE [user] (
    [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [user_id] nvarchar(50) NOT NULL UNIQUE,
    [user_number] nvarchar(50) NULL,
    [user_type] nvarchar(10) NULL,
    [user_password] nvarchar(100) NULL,
    [user_password_money] nvarchar(100) NULL,
    [user_up] nvarchar(50) NULL,
    [user_money] decimal(18,2) NOT NULL DEFAULT (0),
    [bet_money] decimal(18,2) NOT NULL DEFAULT (0),
    [user_credit] decimal(18,2) NOT NULL DEFAULT (0),
    [user_credit_init] decimal(18,2) NOT NULL DEFAULT (0),
    [user_level] int NULL,
    [fan_shui] float NULL,
    [online] nvarchar(10) NULL,
    [onlineInfo] nvarchar(200) NULL,
    [onlineLastTime] datetime NULL,
    [lock] nvarchar(10) NOT NULL DEFAULT (N'否'),
    [date_time] datetime NOT NULL DEFAULT (GETDATE()),
    [server_zone] int NULL,
    [token] nvarchar(100) NULL,
    [bank_name] nvarchar(100) NULL,
    [bank_user] nvarchar(100) NULL,
    [bank_number] nvarchar(50) NULL,
    [bank_ceng] nvarchar(50) NULL,
    [user_tel] nvarchar(50) NULL,
    [user_qq] nvarchar(50) NULL,
    [user_weixin] nvarchar(50) NULL,
    [user_email] nvarchar(100) NULL,
    [user_name] nvarchar(100) NULL,
    [recommend_user_id] nvarchar(50) NULL,
    [remark] ntext NULL,
    [is_xuxian] nvarchar(10) NOT NULL DEFAULT (N'否'),
    [lottery_pan] nvarchar(10) NULL,
    [is_present] nvarchar(10) NULL,
    [chedan] nvarchar(10) NULL,
    [tixian] nvarchar(10) NULL,
    [update_time] datetime NULL DEFAULT (GETDATE()),
    [update_qq] nvarchar(10) NULL,
    [is_bet_alert] nvarchar(10) NULL,
    [is_show_betconfirm] nvarchar(10) NULL,
    [reg_peiE] nvarchar(50) NULL,
    [poker_user_id] nvarchar(50) NULL,
    [chongzhi_times] int NULL,
    [topup_money] decimal(18,2) NULL,
    [topup_time] datetime NULL,
    [pt_user_id] nvarchar(50) NULL,
    [pt_pwd] nvarchar(100) NULL,
    [bbin_user_id] nvarchar(50) NULL,
    [bbin_pwd] nvarchar(100) NULL,
    [uppername] nvarchar(50) NULL,
    [vip_name] nvarchar(50) NULL,
    [user_intergral] int NULL,
    [vip_update_time] nvarchar(50) NOT NULL DEFAULT (N''),
    [is_ban_chatroom] int NULL,
    [quota] nvarchar(50) NULL,
    [quota_least] int NULL,
    [fenhong] float NULL,
    [money_bet] nvarchar(50) NULL,
    [user_cen] nvarchar(10) NULL,
    [tuiguang_url] nvarchar(500) NULL,
    [default_down_user_level] nvarchar(10) NULL,
    [bbin_uppername] nvarchar(50) NULL,
    [mg_username] nvarchar(50) NULL,
    [mg_password] nvarchar(100) NULL,
    [kefu_user_id] nvarchar(50) NULL,
    [is_fandian] nvarchar(10) NULL,
    [tuiguang_short_url] nvarchar(500) NULL
)
GO

CREATE TABLE [user_cen] (
    [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [cen_name] nvarchar(50) NOT NULL,
    [bet_money_min] decimal(18,2) NULL,
    [bet_money_max] decimal(18,2) NULL,
    [bet_money_qi_max] decimal(18,2) NULL,
    [bet_money_reward_max] decimal(18,2) NULL,
    [bet_zhuihao_qishu] int NULL,
    [bet_zhuihao_times] int NULL,
    [lucky28_min_bet] decimal(18,2) NULL,
    [lucky28_max_bet] decimal(18,2) NULL,
    [ag_zrsx_rate] decimal(18,4) NULL,
    [ag_dzyx_rate] decimal(18,4) NULL,
    [ng_zrsx_rate] decimal(18,4) NULL,
    [ng_dzyx_rate] decimal(18,4) NULL,
    [ng_sport_rate] decimal(18,4) NULL,
    [ng_cp_rate] decimal(18,4) NULL,
    [pt_dzyx_rate] decimal(18,4) NULL,
    [bet_rakeback] decimal(18,4) NULL
)
GO

CREATE TABLE [user_level] (
    [level_id] int NOT NULL PRIMARY KEY,
    [level_value] float NOT NULL,
    [fenhong] float NOT NULL
)
GO

CREATE TABLE [user_lottery_pan] (
    [lottery_pan] nvarchar(10) NULL
)
GO

CREATE TABLE [user_settings] (
    [user_id] nvarchar(50) NOT NULL,
    [category] nvarchar(50) NOT NULL,
    [attribute_name] nvarchar(100) NOT NULL,
    [attribute_value] nvarchar(500) NULL,
    [Enabled] nvarchar(10) NULL,
    [DateInserted] datetime NULL
)
GO

CREATE TABLE [vip_config] (
    [vip_id] nvarchar(36) NOT NULL PRIMARY KEY,
    [vip_code] nvarchar(50) NULL,
    [vip_name] nvarchar(50) NULL,
    [vip_number] int NULL,
    [vip_down_rate] decimal(18,4) NULL,
    [vip_send_money] decimal(18,2) NULL,
    [vip_win_single_money] decimal(18,2) NULL,
    [vip_win_money] decimal(18,2) NULL,
    [vip_withdraw_money] decimal(18,2) NULL,
    [vip_kefu] nvarchar(50) NULL,
    [vip_withdraw_count] int NULL
)
GO

DECLARE @sql nvarchar(max)
SET @sql = N'CREATE TABLE [lottery_bet_' + CONVERT(varchar(6), GETDATE(), 112) + N'] ( [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY, [order_id] nvarchar(50) NULL, [user_id] nvarchar(50) NULL, [lottery_type] nvarchar(10) NULL, [lottery_pan] nvarchar(10) NULL, [expect_number] nvarchar(50) NULL, [status] nvarchar(10) NOT NULL DEFAULT (N''否''), [bet_money] decimal(18,2) NOT NULL DEFAULT (0), [account] decimal(18,2) NOT NULL DEFAULT (0), [reward] decimal(18,2) NULL, [return_point] decimal(18,2) NULL, [bet_record] nvarchar(max) NULL, [bet_record_bz] ntext NULL, [bet_content] nvarchar(max) NULL, [open_number] nvarchar(200) NULL, [date_time] datetime NULL DEFAULT (GETDATE()), [bet_id] int NULL )'
EXEC(@sql)
GO

CREATE PROCEDURE [PROCE_PAGECHANGE]
    @TableName varchar(50),
    @ReFieldsStr varchar(200),
    @OrderString varchar(200),
    @WhereString varchar(500),
    @PageSize int,
    @PageIndex int,
    @TotalRecord int
AS
BEGIN
    DECLARE @sql nvarchar(4000)
    DECLARE @firstRow int
    DECLARE @lastRow int
    SET @firstRow = (@PageIndex - 1) * @PageSize
    SET @lastRow = @PageIndex * @PageSize
    SET @sql = N'SELECT * FROM (SELECT ' + @ReFieldsStr + N', ROW_NUMBER() OVER (ORDER BY ' + @OrderString + N') AS RowNum FROM ' + @TableName + N' WHERE ' + @WhereString + N') AS PagedRows WHERE RowNum > ' + CAST(@firstRow AS varchar(20)) + N' AND RowNum <= ' + CAST(@lastRow AS varchar(20)) + N' ORDER BY RowNum'
    EXEC(@sql)
    SET @sql = N'SELECT COUNT(1) AS TotalRecord FROM ' + @TableName + N' WHERE ' + @WhereString
    EXEC(@sql)
END
GO
