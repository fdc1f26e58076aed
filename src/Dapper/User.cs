using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace ClsDatabase.Dapper
{
    /// <summary>
    /// This is mapped to the "User" table, and each property name must equal its column name
    /// because mapping is by name. Renaming a property breaks reads and writes unless the column
    /// changes too.
    /// </summary>
    [Serializable]

    //使用Table特性，指定实体类对应的数据库表
    [Table("User")]
    public class User
    {

        /// <summary>
        /// 用户id 递增
        /// </summary>
        public int id { get; set; }
        /// <summary>
        /// UID 系统自动生成id
        /// </summary>
        public string user_id { get; set; }
        /// <summary>
        /// 账号
        /// </summary>
        public string user_number { get; set; }
        /// <summary>
        /// 用户类型 Agent|Vip
        /// </summary>
        public string user_type { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        public string user_password { get; set; }
        /// <summary>
        /// 资金密码
        /// </summary>
        public string user_password_money { get; set; }
        /// <summary>
        /// 上级UID
        /// </summary>
        public string user_up { get; set; }
        /// <summary>
        /// 用户金额
        /// </summary>
        public decimal user_money { get; set; }
        /// <summary>
        /// 下注金额
        /// </summary>
        public decimal bet_money { get; set; }
        /// <summary>
        /// 额度
        /// </summary>
        public string user_level { get; set; }
        /// <summary>
        /// 额度上限
        /// </summary>
        public string quota { get; set; }
        /// <summary>
        /// 额度下限
        /// </summary>
        public Int32 quota_least { get; set; }
        /// <summary>
        /// 名字
        /// </summary>
        public string reg_peiE { get; set; }
        /// <summary>
        /// 昵称
        /// </summary>
        public string user_name { get; set; }
        /// <summary>
        /// qq
        /// </summary>
        public string user_qq { get; set; }
        /// <summary>
        /// 手机号
        /// </summary>
        public string user_tel { get; set; }
        /// <summary>
        /// 邮箱
        /// </summary>
        public string user_email { get; set; }
        /// <summary>
        /// 银行卡名称
        /// </summary>
        public string bank_name { get; set; }
        /// <summary>
        /// 银行卡用户名
        /// </summary>
        public string bank_user { get; set; }
        /// <summary>
        /// 银行卡号
        /// </summary>
        public string bank_number { get; set; }
        /// <summary>
        /// 撤单
        /// </summary>
        public string chedan { get; set; }
        /// <summary>
        /// 提现
        /// </summary>
        public string tixian { get; set; }
        /// <summary>
        /// 是否在线
        /// </summary>
        public string online { get; set; }
        /// <summary>
        /// 最后在线时间
        /// </summary>
        public DateTime? onlineLastTime { get; set; }
        /// <summary>
        /// 在线信息
        /// </summary>
        public string onlineInfo { get; set; }
        /// <summary>
        /// 锁定
        /// </summary>
        public string Lock { get; set; }
        /// <summary>
        /// 注册时间
        /// </summary>
        public DateTime? date_time { get; set; }
        /// <summary>
        /// 占成
        /// </summary>
        public Double fenhong { get; set; }
        /// <summary>
        /// 总下注
        /// </summary>
        public string money_bet { get; set; }
        /// <summary>
        /// token
        /// </summary>
        public string token { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }
        /// <summary>
        /// 
        /// 放在这里 表示代理一层单独管控一层
        /// </summary>
        public string user_cen { get; set; }
        /// <summary>
        /// 会员是否显示虚线
        /// </summary>
        public string is_xuxian { get; set; }
        /// <summary>
        /// 盘口
        /// </summary>
        public string lottery_pan { get; set; }
        /// <summary>
        /// 返水
        /// </summary>
        public Double fan_shui { get; set; }
        /// <summary>
        /// 会员推广链接
        /// </summary>
        public string tuiguang_url { get; set; }
        /// <summary>
        /// 修改时间
        /// </summary>
        public DateTime? update_time { get; set; }
        /// <summary>
        /// 修改人
        /// </summary>
        public string update_qq { get; set; }
        /// <summary>
        /// 银行卡所在省份
        /// </summary>
        public string bank_ceng { get; set; }
        /// <summary>
        /// 所属服务队
        /// </summary>
        public Int32 server_zone { get; set; }
        /// <summary>
        /// 推荐人UID
        /// </summary>
        public string recommend_user_id { get; set; }
        /// <summary>
        /// 是否使用免额度状态
        /// </summary>
        public string is_present { get; set; }
        /// <summary>
        /// 该用户下级 默认类型
        /// </summary>
        public String default_down_user_level { get; set; }
        /// <summary>
        /// BBIN账号
        /// </summary>
        public string bbin_user_id { get; set; }
        /// <summary>
        /// BBIN密码
        /// </summary>
        public string bbin_pwd { get; set; }
        /// <summary>
        /// BBIN所属代理
        /// </summary>
        public string bbin_uppername { get; set; }
        /// <summary>
        /// 上级代理
        /// </summary>
        public string uppername { get; set; }

        /// <summary>
        /// PT账号
        /// </summary>
        public string pt_user_id { get; set; }
        /// <summary>
        /// PT 密码
        /// </summary>
        public string pt_pwd { get; set; }

        /// <summary>
        /// 会员积分
        /// </summary>
        public int user_intergral { get; set; }
        /// <summary>
        /// 会员等级
        /// </summary>
        public String vip_name { get; set; }
        /// <summary>
        /// 会员等级最后更新时间
        /// </summary>
        public String vip_update_time { get; set; }
        /// <summary>
        /// MG账号
        /// </summary>
        public string mg_username { get; set; }
        /// <summary>
        /// MG密码
        /// </summary>
        public string mg_password { get; set; }

        /// <summary>
        /// 客服账号  可以是 一个或者多个客服账号 使用 , 作为分割符
        /// 如果是空 那么自动分配一个客服账号
        /// </summary>
        public String kefu_user_id { get; set; }

        /// <summary>
        /// 用户充值次数
        /// </summary>
        public int chongzhi_times { get; set; }


        /// <summary>
        /// 是否开启反点
        /// </summary>
        public String is_fandian { get; set; }

        /// <summary>
        /// 是否接收下注提醒
        /// </summary>
        public String is_bet_alert { get; set; }
        
        /// <summary>
        /// 是否显示再来一单
        /// </summary>
        public string is_show_betconfirm { get; set; }

        /// <summary>
        /// 会员微信
        /// </summary>
        public string user_weixin { get; set; }
        
        /// <summary>
        /// 快捷推广链接代表
        /// </summary>
        public string tuiguang_short_url { get; set; }
    }

}
