/*
 * Plain record of a device's model, platform name and OS version plus the platform-specific
 * identifier strings reported for it; it has no behavior.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class DeviceAssociation
    {
        public DeviceAssociation()
        {
        }

        public string DeviceModel { get; set; }
        public string PlatformName { get; set; }
        public string OSVersion { get; set; }

        public string Gaid { get; set; }
        public string AndroidId { get; set; }
        public string Idfa { get; set; }
        public string Idfv { get; set; }
    }
}
