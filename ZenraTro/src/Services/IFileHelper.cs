namespace ZenraTro.Services
{
    /// <summary>
    /// 文件系统服务接口
    /// </summary>
    public interface IFileHelper
    {
        /// <summary>
        /// 获取本地文件系统路径
        /// </summary>
        /// <param name="filename">文件名</param>
        /// <returns>本地路径</returns>
        string GetLocalFilePath(string filename);

        /// <summary>
        /// The path of the local database file.
        /// </summary>
        /// <param name="filename">文件名</param>
        /// <returns>本地路径</returns>
        string GetLocalDatabaseFilePath(string filename);

    }
}
