/*
 * Registration status shapes: a bare status with its message, and a fuller record that adds the
 * registration id, the user's name and email, the site name and profile header, info and footer
 * text.
 */
namespace ZenraTro.Models
{
    public class RegistrationStatusDto
    {
        public string Status { get; set; }
        public string StatusMessage { get; set; }
    }

    public class RegistrationStatusInfo
    {
        public int RegistrationId { get; set; }
        public string Status { get; set; }
        public string StatusMessage { get; set; }
        public string UserFullName { get; set; }
        public string UserEmail { get; set; }
        public string SiteName { get; set; }
        public string ProfileHeader { get; set; }
        public string ProfileInfo { get; set; }
        public string ProfileFooter { get; set; }
    }
}
