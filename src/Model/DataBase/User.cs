using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace ClsDatabase.Model.DataBase
{
    /// <summary>
    /// 会员
    /// </summary>
    [Serializable]
    [Table("User")]
    public class User
    {
        /// <summary>
        /// The parameterless constructor lets Entity Framework and reflection create instances.
        /// </summary>
        public User()
        { }
        #region Model

        /// <summary>
        /// id is a numeric key, kept separate from the text user_id used as the account name.
        /// </summary>
        public int id { get; set; }
        /// <summary>
        /// Message.user_id is also a string, so messages can be joined to members by this value.
        /// </summary>
        public string user_id { get; set; }
        /// <summary>
        /// Kept as text, so leading zeros are preserved and any ordering is by character, not by
        /// number.
        /// </summary>
        public string user_number { get; set; }
        /// <summary>
        /// 总代 帐号种类(H=会员,D=代理,ML=会员,TEST=测试帐号)
        /// </summary>
        public string user_type { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        public string user_password { get; set; }
        /// <summary>
        /// 取款密码
        /// </summary>
        public string user_password_money { get; set; }
        /// <summary>
        /// 上层代理
        /// </summary>
        public string user_up { get; set; }
        /// <summary>
        /// 会员额度
        /// </summary>
        public decimal user_money { get; set; }
        /// <summary>
        /// 会员下注额度
        /// </summary>
        public decimal bet_money { get; set; }
        /// <summary>
        /// 会员代理级数
        /// </summary>
        public string user_level { get; set; }
        /// <summary>
        /// quota is text, while the related quota_least is an int; values must be parsed before any
        /// arithmetic.
        /// </summary>
        public string quota { get; set; }
        /// <summary>
        /// 会员依照代理的会员最大存水
        /// </summary>
        public int quota_least { get; set; }
        /// <summary>
        /// 总代理依会员的最大存水
        /// </summary>
        public string reg_peiE { get; set; }
        /// <summary>
        /// 用户名
        /// </summary>
        public string user_name { get; set; }
        /// <summary>
        /// 用户QQ
        /// </summary>
        public string user_qq { get; set; }
        /// <summary>
        /// 用户电话
        /// </summary>
        public string user_tel { get; set; }
        /// <summary>
        /// 用户电子邮箱
        /// </summary>
        public string user_email { get; set; }
        /// <summary>
        /// 银行名
        /// </summary>
        public string bank_name { get; set; }
        /// <summary>
        /// 银行账户姓名
        /// </summary>
        public string bank_user { get; set; }
        /// <summary>
        /// 银行帐号
        /// </summary>
        public string bank_number { get; set; }
        /// <summary>
        /// 是否允许会员撤单  Y 允许  N 禁止
        /// </summary>
        public string chedan { get; set; }
        /// <summary>
        /// 是否允许会员提现额度  Y 允许  N 禁止
        /// </summary>
        public string tixian { get; set; }
        /// <summary>
        /// Y 可以上线　N 不能上线
        /// </summary>
        public string online { get; set; }
        /// <summary>
        /// 上次登录时间
        /// </summary>
        public DateTime? onlineLastTime { get; set; }
        /// <summary>
        /// 上次登录信息
        /// </summary>
        public string onlineInfo { get; set; }
        /// <summary>
        /// 会员状态，Y=冻结
        /// </summary>
        public string Lock { get; set; }
        /// <summary>
        /// 加入时间
        /// </summary>
        public DateTime? date_time { get; set; }
        /// <summary>
        /// 分红比例
        /// </summary>
        public double fenhong { get; set; }
        /// <summary>
        /// 投注金额
        /// </summary>
        public string money_bet { get; set; }
        /// <summary>
        /// MD5验证码
        /// </summary>
        public string token { get; set; }
        /// <summary>
        /// Free text; nothing in this class limits its length.
        /// </summary>
        public string remark { get; set; }
        /// <summary>
        /// N为总代者，Y为只有会员的上层总代。
        /// </summary>
        public string user_cen { get; set; }
        /// <summary>
        /// 是否虚线
        /// </summary>
        public string is_xuxian { get; set; }
        /// <summary>
        /// G=广东，B=BBIN
        /// </summary>
        public string lottery_pan { get; set; }
        /// <summary>
        /// 反水金额
        /// </summary>
        public double fan_shui { get; set; }
        /// <summary>
        /// 广东5D推广连接
        /// </summary>
        public string tuiguang_url { get; set; }
        /// <summary>
        /// 时间
        /// </summary>
        public DateTime? update_time { get; set; }
        /// <summary>
        /// Kept as text next to the nullable update_time.
        /// </summary>
        public string update_qq { get; set; }
        /// <summary>
        /// Mapped as text like the other bank fields.
        /// </summary>
        public string bank_ceng { get; set; }
        /// <summary>
        /// 服务器区，1：代表一区，2：代表二区，3：代表三区
        /// </summary>
        public int server_zone { get; set; }
        /// <summary>
        /// 第一代理推荐人ID
        /// </summary>
        public string recommend_user_id { get; set; }
        /// <summary>
        /// 是否是正式账号，N 代表测试账号，这个号无限转账无限存款，Y代表正式账号
        /// </summary>
        public string is_present { get; set; }
        /// <summary>
        /// 默认下线层级，用于最后一级下线赋值
        /// </summary>
        public string default_down_user_level { get; set; }
        /// <summary>
        /// BBIN用户名
        /// </summary>
        public string bbin_user_id { get; set; }
        /// <summary>
        /// BBIN密码
        /// </summary>
        public string bbin_pwd { get; set; }
        /// <summary>
        /// BBIN推荐人
        /// </summary>
        public string bbin_uppername { get; set; }
        /// <summary>
        /// 推荐人
        /// </summary>
        public string uppername { get; set; }
        /// <summary>
        /// PT用户名
        /// </summary>
        public string pt_user_id { get; set; }
        /// <summary>
        /// PT密码
        /// </summary>
        public string pt_pwd { get; set; }
        /// <summary>
        /// PT会员积分
        /// </summary>
        public int user_intergral { get; set; }
        /// <summary>
        /// 代理vip名称
        /// </summary>
        public string vip_name { get; set; }
        /// <summary>
        /// vip升级时间
        /// </summary>
        public string vip_update_time { get; set; }
        /// <summary>
        /// MG用户名
        /// </summary>
        public string mg_username { get; set; }
        /// <summary>
        /// MG密码
        /// </summary>
        public string mg_password { get; set; }
        /// <summary>
        /// MG会员的客服ID
        /// </summary>
        public string kefu_user_id { get; set; }
        /// <summary>
        /// 会员充值次数
        /// </summary>
        public int chongzhi_times { get; set; }
        /// <summary>
        /// 会员详情界面是否需要显示点位 1为需要  0为不需要
        /// </summary>
        public string is_fandian { get; set; }
        /// <summary>
        /// 会员是否开启下注提示1为开启  0为关闭
        /// </summary>
        public string is_bet_alert { get; set; }
        /// <summary>
        /// 会员下注确认提示，1：开启，0：关闭
        /// </summary>
        public string is_show_betconfirm { get; set; }
        /// <summary>
        /// 会员微信
        /// </summary>
        public string user_weixin { get; set; }
        /// <summary>
        /// 推广链接缩短后的链接
        /// </summary>
        public string tuiguang_short_url { get; set; }
        #endregion Model
    }
}
