/*
 * Describes a user record for System.Text.Json, mapping snake_case fields such as role_id and the
 * three timestamps onto camel-case properties.
 */
using System;
using System.Text.Json.Serialization;

namespace IXLANO.Models.Api
{
    public class UserDetailModel
    {
        public int id { get; set; }

        [JsonPropertyName("role_id")]
        public int roleId { get; set; }

        public string name { get; set; }

        public string email { get; set; }

        /// <summary>
        /// This property is a non-nullable DateTime, so a JSON null here makes deserialization
        /// throw instead of producing an empty value.
        /// </summary>
        [JsonPropertyName("email_verified_at")]
        public DateTime emailVerifiedAt { get; set; }

        public string profilePic { get; set; }

        public int status { get; set; }

        [JsonPropertyName("created_at")]
        public DateTime createdAt { get; set; }

        [JsonPropertyName("updated_at")]
        public DateTime updatedAt { get; set; }

        public string token { get; set; }
    }
}
