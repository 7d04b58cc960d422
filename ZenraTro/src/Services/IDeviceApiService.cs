/*
 * Refit client for the devices REST endpoints: Refit builds the implementation, fills {deviceId}
 * from the int argument and serialises DeviceDto as the request body.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ZenraTro.Models;
using Refit;

namespace ZenraTro.Services
{
    public interface IDeviceApiService
    {
        [Get("/v1/devices/{deviceId}")]
        Task<DeviceResource> GetDeviceById(int deviceId);

        [Get("/v1/devices/{deviceId}/options")]
        Task<List<OptionResource>> GetOptionsByDeviceId(int deviceId);

        [Post("/v1/devices")]
        Task<DeviceResource> CreateDevice([Body] DeviceDto deviceDto);

        /// <summary>
        /// Updates go by POST to the device's route, not by PUT.
        /// </summary>
        [Post("/v1/devices/{deviceId}")]
        Task<DeviceResource> UpdateDevice(int deviceId, [Body] DeviceDto deviceDto);
    }
}
