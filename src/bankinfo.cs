namespace ClsDatabase
{
    /// <summary>
    /// 银行账户信息
    /// </summary>
    public class BankInfo
    {
        /// <summary>
        /// 账户ID
        /// </summary>
        public string bankId;
        /// <summary>
        /// 银行名称
        /// </summary>
        public string bankName;
        /// <summary>
        /// 银行账户 持卡人
        /// </summary>
        public string bankUser;
        /// <summary>
        /// 银行账户账号
        /// </summary>
        public string bankNumber;
        /// <summary>
        /// Like the other fields, this is a plain string that stays null until set; nothing in this
        /// type checks it.
        /// </summary>
        public string payUrl;
        /// <summary>
        /// 会员 返利账号
        /// </summary>
        public string userNumber;
        /// <summary>
        /// 银行账户代码
        /// </summary>
        public string bankCode;
    }
}
