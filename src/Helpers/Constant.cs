using System;
using System.Collections.Generic;

namespace SymeRia.Helpers
{
    /// <summary>
    /// Values shared across the app. The two URLs read their environment variables once, when this
    /// class is first used, and the dictionary starts empty.
    /// </summary>
    public static class Constant
    {
        public const string ClientId = "SymeRiaMobile";
        public const string ClientSecret = "b7Iq2Em1Tb8Qd0Mj";

        // A phone number starting with these digits switches the API host (see LoginPage).
        public const string First8DigitsOfHostChangeCode = "99999999";

        // The API address used until the login names the company's server; SYMERIA_API_URL replaces it.
        public static readonly string DefaultApiUrl = Environment.GetEnvironmentVariable("SYMERIA_API_URL") ?? "https://www5.scheduling.example/qsrmobileapi/";

        // The chat service's REST address; SYMERIA_CHAT_URL replaces it.
        public static readonly string ChatUrl = Environment.GetEnvironmentVariable("SYMERIA_CHAT_URL") ?? "https://apps.applozic.com/rest/ws/";

        // DatabaseServerName -> ApiUrl of every API server, for failover.
        public static Dictionary<string, string> ApiUrlByDatabaseServerName { get; } = new Dictionary<string, string>();
    }
}
