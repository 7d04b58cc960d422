namespace ZenraTro.Services
{
    /// <summary>
    /// App服务初始化响应代码
    /// </summary>
    public enum ResponseCode
    {
        /// <summary>
        /// 成功
        /// </summary>
        Success = 0,

        /// <summary>
        /// 网络连接错误
        /// </summary>
        NotConnected,

        /// <summary>
        /// API授权错误
        /// </summary>
        Unauthorized,

        /// <summary>
        /// 其他错误
        /// </summary>
        Error,

        /// <summary>
        /// 应用配置错误
        /// </summary>
        ConfigurationError,

        /// <summary>
        /// 未找到服务
        /// </summary>
        ServiceNotFound
    }
}
