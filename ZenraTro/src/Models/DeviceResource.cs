/*
 * Plain data shapes for device details and key/value options. DeviceResource and DeviceDto carry
 * the same eight properties. SplashPageModel fills a DeviceDto from CrossDeviceInfo and the stored
 * DeviceId, sends it with SaveDeviceDirect and takes DeviceId back from the returned object.
 */
namespace ZenraTro.Models
{
    public class OptionResource
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class DeviceResource
    {
        public int DeviceId { get; set; }
        public string PlatformDeviceId { get; set; }
        public string PlatformName { get; set; }
        public string PlatformVersion { get; set; }
        public string IdiomName { get; set; }
        public string Manufacturer { get; set; }
        public string ModelName { get; set; }
        public string DeviceName { get; set; }
    }

    public class DeviceDto
    {
        public int DeviceId { get; set; }
        public string PlatformDeviceId { get; set; }
        public string PlatformName { get; set; }
        public string PlatformVersion { get; set; }
        public string IdiomName { get; set; }
        public string Manufacturer { get; set; }
        public string ModelName { get; set; }
        public string DeviceName { get; set; }
    }
}
