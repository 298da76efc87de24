// Stand-in for the support assistant's engine (HP.SupportAssistant.Engine): the default name a new device
// gets in the user's profile, by device type ("1" is a printer).
namespace HP.SupportAssistant.Engine
{
    public static class ProfileCommon
    {
        public static string SetDefaultDeviceName(string deviceType)
        {
            return deviceType == "1" ? "My printer" : "My device";
        }
    }
}
