using ZenraTro.Models;
using System;
using System.Threading.Tasks;

namespace ZenraTro.Services
{
    /// <summary>
    /// 数据遗失资料调查APP处理逻辑接口
    /// </summary>
    public interface IMobileImportManager
    {
        /// <summary>
        /// 验证App注册服务是否可正常登录
        /// </summary>
        /// <returns>可用与否</returns>
        Task<ServiceResponse> VerifyRegistrationService();

        /// <summary>
        /// 初始化设备信息
        /// </summary>
        /// <returns>初始化设备结果</returns>
        Task<(ResponseCode, string)> InitializeDevice();

        /// <summary>
        /// 验证App注册
        /// </summary>
        /// <returns></returns>
        Task<(ResponseCode, string)> VerifyRegistration();

        /// <summary>
        /// 注销当前注册状态
        /// </summary>
        /// <returns></returns>
        Task<ServiceResponse> Unregister();

        /// <summary>
        /// 提交App注册
        /// </summary>
        /// <param name="newRegistration">待提交的注册资料</param>
        /// <returns></returns>
        Task<(ResponseCode, string)> SubmitRegistration(NewRegistrationDto newRegistration);

        /// <summary>
        /// DEBUG 直接保存设备的信息
        /// </summary>
        /// <param name="createDeviceResource"></param>
        /// <returns></returns>
        Task<DeviceResource> SaveDeviceDirect(DeviceDto createDeviceResource);

        /// <summary>
        /// DEBUG 直接验证注册信息
        /// </summary>
        /// <param name="registrationId"></param>
        /// <returns></returns>
        Task<RegistrationResource> VerifyRegistrationDirect(int registrationId);

        /// <summary>
        /// 登记App注册
        /// </summary>
        /// <param name="newRegistrationInfo"></param>
        /// <returns></returns>
        Task<RegistrationResource> Register(NewRegistrationDto newRegistrationInfo);

        /// <summary>
        /// 获取当前所有上传集合状态统计
        /// </summary>
        /// <returns></returns>
        Task<ImportSetStatusSummary> GetImportSetStatusSummary();

        /// <summary>
        /// 创建均一的上传任务记录
        /// </summary>
        /// <param name="caseId"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        Task<ImportSetModel> CreateImportSet(string caseId,string description);

        /// <summary>
        /// 提交上传集合信息到服务器
        /// </summary>
        /// <param name="importSetModel"></param>
        /// <returns></returns>
        Task<bool> SubmitImportSet(ImportSetModel importSetModel);

        /// <summary>
        /// 取消上传集合（只有未提交的文件才能取消,一经提交的资料将提示，已提交无法取消）
        /// </summary>
        /// <param name="importSetModel"></param>
        /// <returns></returns>
        Task<bool> CancelImportSet(ImportSetModel importSetModel);

        /// <summary>
        /// 添加资料文件到指定的上传集合中
        /// </summary>
        /// <param name="importSetModel"></param>
        /// <param name="filePath"></param>
        /// <param name="fileType"></param>
        /// <param name="fileFormat"></param>
        /// <param name="fileDescription"></param>
        /// <param name="fileDuration"></param>
        /// <returns></returns>
        Task<ImportFileModel> AddImportFileAsync(ImportSetModel importSetModel,string filePath,string fileType,string fileFormat,string fileDescription="",TimeSpan? fileDuration=null);

        /// <summary>
        /// 删除指定的资料文件
        /// </summary>
        /// <param name="importSetModel"></param>
        /// <param name="importFileModel"></param>
        /// <returns></returns>
        Task<bool> RemoveImportFileAsync(ImportSetModel importSetModel, ImportFileModel importFileModel);


    }
}
