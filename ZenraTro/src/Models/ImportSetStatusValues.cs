namespace ZenraTro.Models
{
    /// <summary>
    /// 上传集合的状态常量值
    /// </summary>
    public static class ImportSetStatusValues
    {
        /// <summary>
        /// 新建
        /// </summary>
        public const string Created = "NEW";

        /// <summary>
        /// 待办
        /// </summary>
        public const string Pending = "PENDING";

        /// <summary>
        /// 已提交
        /// </summary>
        public const string Submitted = "SUBMITTED";

        /// <summary>
        /// 已完成
        /// </summary>
        public const string Completed = "COMPLETED";
    }
}
