namespace ZenraTro.Core
{
    /// <summary>
    /// Notification通知的等级
    /// </summary>
    public enum NotificationSeverity
    {
        /// <summary>
        /// 常规消息
        /// </summary>
        Info = 0,

        /// <summary>
        /// 警示信息
        /// </summary>
        Warning,

        /// <summary>
        /// 错误信息
        /// </summary>
        Error,

        /// <summary>
        /// 恶性错误信息
        /// </summary>
        Critical
    }
}
