namespace ClsDatabase.ViewModel
{
    /// <summary>
    /// Code, type and success are independent fields, so callers should check success rather than
    /// infer it from Code. data is untyped, and readers must cast it to the expected shape.
    /// </summary>
    public class ResultViewModel
    {
        /// <summary>
        /// 状态码
        /// </summary>
        public int Code { get; set; }

        /// <summary>
        /// 是否执行成功
        /// </summary>
        public bool success { get; set; }
        
        /// <summary>
        /// 提示类型
        /// </summary>
        public int type { get; set; }


        /// <summary>
        /// 错误信息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 数据
        /// </summary>
        public object data { get; set; }
    }
}
