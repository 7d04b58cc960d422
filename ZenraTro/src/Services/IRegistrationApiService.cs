using System.Collections.Generic;
using System.Threading.Tasks;
using ZenraTro.Models;
using Refit;

namespace ZenraTro.Services
{
    /// <summary>
    /// 提供一组用于应用注册的接口服务
    /// </summary>
    public interface IRegistrationApiService
    {
        /// <summary>
        /// 根据注册ID,获取远程服务器的对应应用注册信息
        /// </summary>
        /// <param name="registrationId">提交的应用注册ID</param>
        /// <returns>返回的注册信息</returns>
        [Get("/v1/registrations/{registrationId}")]
        Task<RegistrationResource> GetRegistrationById(int registrationId);

        /// <summary>
        /// 根据注册ID,获取选项 
        /// </summary>
        /// <param name="registrationId"></param>
        /// <returns></returns>
        [Get("/v1/registrations/{registrationId}/options")]
        Task<List<OptionResource>> GetOptionsByRegistrationId(int registrationId);

        /// <summary>
        /// 创建新的注册信息
        /// </summary>
        /// <param name="newRegistrationDto">待创建的注册信息</param>
        /// <returns>创建后的注册信息</returns>
        [Post("/v1/registrations")]
        Task<RegistrationResource> CreateRegistration([Body] NewRegistrationDto newRegistrationDto);

        /// <summary>
        /// 更新注册信息的状态
        /// </summary>
        /// <param name="registrationId">注册ID</param>
        /// <param name="registrationStatusDto">待更新的注册信息状态</param>
        /// <returns>更新后的注册信息</returns>
        [Post("/v1/registrations/{registrationId}/status")]
        Task<RegistrationResource> UpdateRegistrationStatus(int registrationId, [Body] RegistrationStatusDto registrationStatusDto);
    }
}
