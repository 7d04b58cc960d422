namespace ZenraTro.Models
{
    /// <summary>
    /// 注册状态常量值
    /// </summary>
    public static class RegistrationStatusValues
    {
        /// <summary>
        /// 未注册
        /// </summary>
        public const string Unregistered = "UNREGISTERED";

        /// <summary>
        /// 待审核
        /// </summary>
        public const string Pending = "PENDING";

        /// <summary>
        /// 已注册
        /// </summary>
        public const string Registered = "REGISTERED";

        /// <summary>
        /// 已拒绝
        /// </summary>
        public const string Rejected = "REJECTED";

        /// <summary>
        /// 已停用
        /// </summary>
        public const string Disabled = "DISABLED";
    }
}
