/*
 * Pairs one boolean notification setting with a token type, a device ID and a platform.
 */
namespace SymeRia.Models
{
    public class NotificationSettingModel
    {
        public string TokenType { get; set; }
        public string DevicePlatform { get; set; }
        public string DeviceID { get; set; }
        public bool SettingValue { get; set; }
    }
}
