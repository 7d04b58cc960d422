// Stand-in for the Xam.Plugin.DeviceInfo package (not served by NuGet): the values of this
// machine, which plays the phone.
using System;
using System.IO;
using System.Runtime.InteropServices;
using Plugin.DeviceInfo.Abstractions;

namespace Plugin.DeviceInfo.Abstractions
{
    public enum Platform { Unknown, iOS, Android, WindowsPhone, Windows, WindowsTablet, WindowsPhoneRT, Tizen, macOS, tvOS, watchOS, GTK }

    public enum Idiom { Unknown, Phone, Tablet, Desktop, TV, Watch, Car }
}

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static DeviceInfoImplementation Current { get; } = new DeviceInfoImplementation();
    }

    public class DeviceInfoImplementation
    {
        public string Id => Read("/etc/machine-id") ?? Environment.MachineName;
        public string Version => Environment.OSVersion.Version.ToString();
        /// <summary>
        /// Always Android, and Idiom below always Phone, whatever this machine is; the package
        /// reports the real device.
        /// </summary>
        public Platform Platform => Platform.Android;
        public string Manufacturer => Read("/sys/devices/virtual/dmi/id/sys_vendor") ?? RuntimeInformation.OSDescription;
        public string Model => Read("/sys/devices/virtual/dmi/id/product_name") ?? RuntimeInformation.OSArchitecture.ToString();
        public Idiom Idiom => Idiom.Phone;
        public string DeviceName => Environment.MachineName;

        static string Read(string path) => File.Exists(path) ? File.ReadAllText(path).Trim() : null;
    }
}
