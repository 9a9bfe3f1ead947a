/*
 * Groups the settings for the broker API: keys and encrypted IDs for authentication, app identity
 * values, the user's login details and the base address. Each value is a plain settable string
 * property.
 */
namespace  MktProApi.Models
{
    public class FivePaisaConfig
    {
        public string APIKey { get; set; }
        public string EncryptionKey { get; set; }
        public string EncryptUserId { get; set; }
        public string ClientCode { get; set; }
        public string RequestToken { get; set; }
        public string AppName { get; set; }
        public string AppSource { get; set; }
        public string UserId { get; set; }
        public string Password { get; set; }
        public string UserKey { get; set; }
        /// <summary>
        /// The broker API's address, such as https://openapi.5paisa.com.
        /// </summary>
        public string ApiUrl { get; set; }
    }

}
