// Stand-in for the TiltingPoint publisher SDK: TPDeviceInfo. This machine has no advertising or
// vendor ids, so each is null (the game sends an empty string in its place).
namespace TiltingPoint
{
    public static class TPDeviceInfo
    {
        public static string AndroidId { get { return null; } }
        public static string Gaid { get { return null; } }
        public static string Idfa { get { return null; } }
        public static string Idfv { get { return null; } }
    }
}
