using System.Collections.Generic;

namespace ZenraTro.Models
{
    /// <summary>
    /// A registration as the server returns it; the profile lines are shown on the home page.
    /// </summary>
    public class RegistrationResource
    {
        public int DeviceId { get; set; }
        public int RegistrationId { get; set; }
        public string Status { get; set; }
        public string StatusMessage { get; set; }
        public string SiteCode { get; set; }
        public string UserName { get; set; }
        public string ProfileHeader { get; set; }
        public string ProfileInfo { get; set; }
        public string ProfileFooter { get; set; }
    }

    /// <summary>
    /// Sent to create a registration for this device.
    /// </summary>
    public class NewRegistrationDto
    {
        public int DeviceId { get; set; }
        public string UserName { get; set; }
        public string UserPassword { get; set; }
        public string UserEmail { get; set; }
        public Dictionary<string, string> Fields { get; set; }
    }

    /// <summary>
    /// A site the user can register with.
    /// </summary>
    public class SiteResource
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }
}
