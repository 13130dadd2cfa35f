/*
 * Maps an app version record from JSON, keeping the timestamps as raw strings and carrying notes
 * and app_url alongside the version.
 */
using System.Text.Json.Serialization;

namespace IXLANO.Models.Dashboard
{
    public class ApiVersionModel
    {
        [JsonPropertyName("id")]
        public int id { get; set; }

        [JsonPropertyName("app_version")]
        public string appVersion { get; set; }

        [JsonPropertyName("created_at")]
        public string createdAt { get; set; }

        [JsonPropertyName("updated_at")]
        public string updatedAt { get; set; }

        [JsonPropertyName("notes")]
        public string notes { get; set; }
        [JsonPropertyName("app_url")]
        public string appUrl { get; set; }
    }
}
