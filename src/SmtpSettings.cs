/*
 * Holds SMTP connection settings (sender address, user name, password, host, port and SSL flag),
 * each read from a lowercase JSON key.
 */
using Newtonsoft.Json;

namespace DeliveryMobile
{
    public class SmtpSettings
    {
        [JsonProperty("email")]
        public string Email { get; set; }
        [JsonProperty("user")]
        public string User { get; set; }
        [JsonProperty("pass")]
        public string Pass { get; set; }
        [JsonProperty("host")]
        public string Host { get; set; }
        [JsonProperty("port")]
        public int Port { get; set; }
        [JsonProperty("ssl")]
        public bool Ssl { get; set; }
    }
}
