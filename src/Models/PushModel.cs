namespace SymeRia.Models
{
    // The device's push token, as registered with the API.
    public class PushModel
    {
        public string Token { get; set; }
        public string TokenType { get; set; }
        public string DeviceID { get; set; }
        public string DevicePlatform { get; set; }
    }
}
