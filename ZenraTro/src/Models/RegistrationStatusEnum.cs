namespace ZenraTro.Models
{
    /// <summary>
    /// 注册状态枚举
    /// </summary>
    public enum RegistrationStatusEnum
    {
        /// <summary>
        /// 未注册
        /// </summary>
        Unregistered,

        /// <summary>
        /// 待审核
        /// </summary>
        Pending,

        /// <summary>
        /// 已注册
        /// </summary>
        Registered,

        /// <summary>
        /// 已拒绝
        /// </summary>
        Rejected,

        /// <summary>
        /// 已停用
        /// </summary>
        Disabled,
    }
}
