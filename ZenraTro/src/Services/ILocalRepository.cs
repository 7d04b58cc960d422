using ZenraTro.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZenraTro.Services
{
    /// <summary>
    /// 提供本地数据库访问服务
    /// </summary>
    public interface ILocalRepository
    {
        /// <summary>
        /// 初始化任务
        /// </summary>
        Task Initialization { get; }

        /// <summary>
        /// 根据设备ID获取存储在本地的设备信息
        /// </summary>
        /// <param name="DeviceId">要搜索的设备ID</param>
        /// <returns>存储的设备信息</returns>
        Task<DeviceResource> GetDeviceAsync(int DeviceId);

        /// <summary>
        /// 保存设备信息到数据库
        /// </summary>
        /// <param name="deviceInfo">要保存的设备信息</param>
        /// <returns>操作结果</returns>
        Task<int> SaveDeviceAsync(DeviceResource deviceInfo);

        /// <summary>
        /// 根据应用ID获取存储在数据库中的信息
        /// </summary>
        /// <param name="RegistrationId">应用ID</param>
        /// <returns></returns>
        Task<RegistrationResource> GetRegistrationAsync(int RegistrationId);

        /// <summary>
        /// 获取数据库中最近保存的应用注册信息
        /// </summary>
        /// <returns></returns>
        Task<RegistrationResource> GetLastRegistrationAsync();

        /// <summary>
        /// 保存应用注册信息到数据库
        /// </summary>
        /// <param name="registrationInfo"></param>
        /// <returns></returns>
        Task<int> SaveRegistrationAsync(RegistrationResource registrationInfo);

        /// <summary>
        /// 根据注册ID获取定义的上传集合
        /// </summary>
        /// <param name="registrationId">注册ID</param>
        /// <returns>上传集合列表</returns>
        Task<List<ImportSetModel>> GetImportSetsByRegistrationIdAsync(int registrationId);

        /// <summary>
        /// 根据状态名称统计符合条件的上传集合数量
        /// </summary>
        /// <param name="registrationId">注册ID</param>
        /// <param name="status">状态名称</param>
        /// <returns>符合条件的数量</returns>
        Task<int> GetImportSetCountByStatusAsync(int registrationId, string status);

        /// <summary>
        /// 保存定义的上传集合
        /// </summary>
        /// <param name="importSetModel"></param>
        /// <returns></returns>
        Task<int> SaveImportSetAsync(ImportSetModel importSetModel);


        /// <summary>
        /// 删除指定的上传集合
        /// </summary>
        /// <param name="importSetModel"></param>
        /// <returns></returns>
        Task<int> DeleteImportSetAsync(ImportSetModel importSetModel);

        /// <summary>
        /// 保存上传的文件
        /// </summary>
        /// <param name="importFileModel"></param>
        /// <returns></returns>
        Task<int> SaveImportFileAsync(ImportFileModel importFileModel);

        /// <summary>
        /// 删除指定的文件信息
        /// </summary>
        /// <param name="importFileModel"></param>
        /// <returns></returns>
        Task<int> DeleteImportFileAsync(ImportFileModel importFileModel);

        /// <summary>
        /// 根据上传集合的Guid获取文件集合
        /// </summary>
        /// <param name="importSetGUID"></param>
        /// <returns></returns>
        Task<List<ImportFileModel>> GetImportFilesByImportSetGUID(Guid importSetGUID);

        /// <summary>
        /// 根据上传集合的本地编号获取文件列表
        /// </summary>
        /// <param name="localImportSetId"></param>
        /// <returns></returns>
        Task<List<ImportFileModel>> GetImportFilesByLocalImportSetId(int localImportSetId);

        /// <summary>
        /// 根据状态名称统计符合条件的上传文件数量
        /// </summary>
        /// <param name="localImportSetId">上传集合数据库ID</param>
        /// <param name="status">状态名称</param>
        /// <returns>符合条件的数量</returns>
        Task<int> GetImportFileCountByStatusAsync(int localImportSetId, string status);

    }
}
