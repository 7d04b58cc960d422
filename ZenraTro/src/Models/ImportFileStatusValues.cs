namespace ZenraTro.Models
{
    /// <summary>
    /// Imported is stored as "COMPLETED". Created, Pending, Submitted and Imported use the same
    /// strings as ImportSetStatusValues, so a stored value alone doesn't show which kind it is.
    /// </summary>
    public static class ImportFileStatusValues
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
        /// 已上传
        /// </summary>
        public const string Uploaded = "UPLOADED";

        /// <summary>
        /// 已完成
        /// </summary>
        public const string Imported = "COMPLETED";

        /// <summary>
        /// 已拒绝上传
        /// </summary>
        public const string Rejected = "REJECTED";
    }
}
