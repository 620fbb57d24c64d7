/*
 * Holds an access and refresh token with their server name and expiry; IsExpired converts Expires
 * to UTC first, so an unspecified-kind time counts as local.
 */
using System;

namespace SymeRia.Models
{
    public class TokenModel
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public string ServerName { get; set; }
        public DateTime Expires { get; set; }

        public bool IsExpired()
        {
            return Expires.ToUniversalTime() <= DateTime.UtcNow;
        }
    }
}
